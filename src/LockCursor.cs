/*
 * Hides and locks the mouse cursor as soon as the object wakes; ShowCursor reverses both settings.
 */
using UnityEngine;

namespace Oblerio
{
	public class LockCursor : MonoBehaviour {

		void Awake()
		{
			HideCursor();
		}

		void HideCursor()
		{
			Cursor.visible = false;
			Cursor.lockState = CursorLockMode.Locked;
		}

		void ShowCursor()
		{
			Cursor.visible = true;
			Cursor.lockState = CursorLockMode.None;
		}
	}
}
