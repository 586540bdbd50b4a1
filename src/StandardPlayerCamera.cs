/*
 * A PlayerCamera whose input hooks enable or disable the MouseLook component on the same object.
 */
using UnityEngine;

namespace Oblerio
{
	public class StandardPlayerCamera : PlayerCamera
	{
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
