using UnityEngine;

namespace Oblerio
{
	public class TakeScreenshot : MonoBehaviour
	{
		private PlayerInputAction take_screenshot_action;
		private string path;

		void Start()
		{
			// get actions
			take_screenshot_action = PlayerInput.GetAction("Screenshot");
			// Without a Screenshot action this component turns itself off.
			if (take_screenshot_action == null)
				this.enabled = false;

			// set path by environment
			if (Application.isEditor)
				path = System.Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar + ".." + System.IO.Path.DirectorySeparatorChar + "Screenshots" + System.IO.Path.DirectorySeparatorChar;
			else
				path = System.Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar + "Screenshots" + System.IO.Path.DirectorySeparatorChar;

			// create path if does not exist
			if (!System.IO.Directory.Exists(path))
				System.IO.Directory.CreateDirectory(path);
		}

		void Update () 
		{
			if (take_screenshot_action.WasPressed)
			{
				// Append filename to path
				var filename = path + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".png";

				Debug.Log("Save Screenshot: " + filename);

				// Capture the screenshot to the specified file.
				Application.CaptureScreenshot(filename, 3);
			}
		}
	}
}
