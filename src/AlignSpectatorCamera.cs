using UnityEngine;

namespace Oblerio
{
	/// <summary>
	/// On a remote body; starts disabled. While enabled it keeps the spectator's camera on this
	/// player: it eases the camera to Distance behind and Height above the body, leaving where it
	/// looks to the viewer.
	/// </summary>
	public class AlignSpectatorCamera : MonoBehaviour
	{
		public float Distance = 4f;
		public float Height = 2f;
		public float Speed = 5f;

		PlayerCamera camera;

		void Awake()
		{
			enabled = false;
			FindObjectOfType<CameraSpawn>().OnSpawn(OnCameraSpawn);
		}

		void OnCameraSpawn(PlayerCamera cam)
		{
			camera = cam;
		}

		void LateUpdate()
		{
			if (camera == null)
				return;

			// Unscaled time, so the camera still follows while the game time is stopped.
			Vector3 target = transform.position - transform.forward * Distance + Vector3.up * Height;
			camera.transform.position = Vector3.Lerp(camera.transform.position, target, Time.unscaledDeltaTime * Speed);
		}
	}
}
