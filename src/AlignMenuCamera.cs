/*
 * Drives a gaze menu once the camera spawns. Every 0.1 s it casts a ray along the camera's
 * direction transform to choose which MenuButton has focus. It eases the camera toward a point in
 * front of that button and forwards Click presses to it. Update runs cast, move and click in that
 * order, so a click goes to the button picked by the latest cast. All timing uses unscaled time,
 * so the menu keeps working when timeScale changes.
 */
using UnityEngine;

namespace Oblerio
{
	public class AlignMenuCamera : MonoBehaviour
	{
		[HideInInspector] public Transform CameraPosition;
		[HideInInspector] public Transform CameraDirection;
		[HideInInspector] public CameraSpawn CameraSpawn;

		public float Distance = 5.0f;
		public float Speed = 1.0f;
		public float TargetSpeed = 2.0f;
		public float Acceleration = 2.0f;

		private Vector3 target_pos;
		private MenuButton active_button;

		private PlayerInputAction click_action;
		private float cast_timer = 0.0f;


		void Start()
		{
			click_action = PlayerInput.GetAction("Click");

			// A spawner assigned in the inspector is used first; otherwise the first one found in
			// the scene is used.
			if (CameraSpawn != null)
			{
				CameraSpawn.OnSpawn(OnCameraSpawn);
			}
			else
			{
	        	FindObjectOfType<CameraSpawn>().OnSpawn(OnCameraSpawn);
			}
		}


		void OnCameraSpawn(PlayerCamera camera)
		{
			CameraPosition = camera.Position;
			CameraDirection = camera.Direction;
			// The target starts at the camera's current spot, so the camera stays still until a
			// button with AlignToMe gets focus.
			target_pos = CameraPosition.position;
		}

		void Update()
		{
			if (CameraPosition == null)
			{
				return;
			}

			cast_button();
			update_position();
			handle_click();
		}


		void cast_button()
		{
			// Throttles the cast to one ray per 0.1 s of unscaled time.
			if (cast_timer > 0)
			{
				cast_timer -= Time.unscaledDeltaTime;
				return;
			}

			cast_timer = 0.1f;


			RaycastHit hit;
			if (Physics.Raycast(CameraDirection.position, CameraDirection.forward, out hit))
			{
				MenuButton[] buttons = hit.collider.GetComponents<MenuButton>();
				// The first enabled MenuButton on the hit collider wins. If none of them is
				// enabled, the previous focus is kept.
				foreach (MenuButton button in buttons)
				{
					if (!button.enabled)
					{
						continue;
					}

					if (active_button != null && active_button != button)
					{
						active_button.Unfocus();
					}

					if (button != null && button != active_button)
					{
						button.Focus();
					}

					active_button = button;
		    		break;					
				}

			}
			else
			if (active_button != null)
			{
				// The ray hit nothing, so the focused button is dropped.
				active_button.Unfocus();
				active_button = null;
			}
 		}

		void update_position()
		{
			if (active_button != null && active_button.AlignToMe)
			{
				// Easing happens in two stages: the target slides toward a point Distance back
				// along the button's facing, and the camera chases the target. For example, a
				// button at (0,0,10) facing +z with Distance 5 gives the point (0,0,5).
				target_pos = Vector3.Lerp(
	      			target_pos, 
					active_button.AlignPosition + active_button.AlignDirection * -Distance,
		    		Time.unscaledDeltaTime * TargetSpeed);
			}

		    CameraPosition.position = Vector3.Lerp(CameraPosition.position, target_pos, Time.unscaledDeltaTime * Speed);
		}

		void handle_click()
		{
			if (click_action != null && click_action.WasPressed)
			{
				if (active_button != null)
				{
					active_button.Click();
				}
				else
				{
					Debug.Log("[AlignMenuCamera] active_button == null");
				}
			}
		}
	}
}
