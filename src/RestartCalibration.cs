/*
 * A gaze trigger. While the camera's ray hits this object, the Image fills over two seconds; when
 * it is full, the view is recentred and the scene reloads. Looking away drains the fill in one
 * second.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;

namespace Oblerio { 
	public class RestartCalibration : MonoBehaviour
	{
		private PlayerCamera camera;
		private bool look_at_me = false;
		private Image image;

		private float interval = 0.1f;

		void Start()
		{
			image = GetComponent<Image>();
			CameraSpawn.OnCameraSpawn(OnCameraSpawn);
		}

		void OnCameraSpawn(PlayerCamera cam)
		{
			camera = cam;
		}

		void Update()
		{
			if (camera != null)
			{
				CastRay();
			}

			if (look_at_me)
			{
				if (image.fillAmount < 1.0f)
				{
					image.fillAmount += Time.deltaTime / 2;

					// Image.fillAmount clamps to the range 0 to 1, so the last step lands exactly
					// on 1.
					if (image.fillAmount == 1)
					{
						Restart();
					}
				}

			}
			else // not in focus
			{
				if (image.fillAmount > 0.0f)
				{
					image.fillAmount -= Time.deltaTime;
				}
			}
		}

		void CastRay()
		{
			// Casts at most once every 0.1 s of scaled time, with a reach of 100 units.
			interval -= Time.deltaTime;
			if (interval > 0)
			{
				return;
			}

			interval = 0.1f;

			RaycastHit hit;
			bool result = Physics.Raycast(
				camera.Position.position,
				camera.Direction.forward,
				out hit,
				100.0f);

			if (!result)
			{
				// cast aborted (hit nothing)
				look_at_me = false;
			}
			else
			{
				// Only a hit on this object's own collider counts, so any nearer collider blocks
				// it.
				look_at_me = hit.collider.gameObject == gameObject;
			}
		}
	
		void Restart()
		{
			AnalyticsApi.LogEvent(this.gameObject.name, "gamepad.restart", 
			   					  "name", GamepadCalibration.GetJoystickNames());

			VRTools.Recenter();
			Game.ReloadScene();
		}
	}
}
