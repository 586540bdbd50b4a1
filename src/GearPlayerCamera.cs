/*
 * Runs the base camera setup, then sets the child Camera's field of view to FOV if FOV is
 * positive.
 */
using UnityEngine;
using System.Collections;

namespace Oblerio {
	public class GearPlayerCamera : PlayerCamera {
	    public float FOV;    

		protected override IEnumerator Start()
		{
			yield return base.Start ();
	        if (FOV > 0)
	        {
	            var cam = GetComponentInChildren<Camera> ();
	            cam.fieldOfView = FOV;
	        }
		}
	}
}
