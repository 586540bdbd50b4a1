/*
 * A PlayerCamera driven by MouseLook: Start inverts gamepad Y before the base setup, and the input
 * hooks switch MouseLook on and off.
 */
using UnityEngine;
using System.Collections;

namespace Oblerio
{
	public class MobilePlayerCamera : PlayerCamera
	{
	    protected override IEnumerator Start()
		{
			var mouse_look = GetComponent<MouseLook> ();
			mouse_look.InvertGamepadY = true;
			return base.Start ();
		}

		public override void EnableInput ()
		{
			var mouse_look = GetComponent<MouseLook> ();
			mouse_look.enabled = true;
		}

		public override void DisableInput ()
		{
			var mouse_look = GetComponent<MouseLook> ();
			mouse_look.enabled = false;
		}        
	}
}
