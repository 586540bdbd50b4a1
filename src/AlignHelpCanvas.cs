/*
 * Makes this object follow the spawned player camera, easing toward a point Distance units to the
 * camera's world left. Nothing moves until the spawn callback hands over the camera.
 */
using UnityEngine;

namespace Oblerio
{
	public class AlignHelpCanvas : MonoBehaviour
	{
		private PlayerCamera camera;

		public float Speed = 1.0f;
		public float Distance = 5.0f;

		void Start()
		{
	        FindObjectOfType<CameraSpawn>().OnSpawn(OnCameraSpawn);
		}


		void OnCameraSpawn(PlayerCamera camera)
		{
			this.camera = camera;
		}

		void Update()
		{
			if (camera != null)
			{
				// The factor is unscaledDeltaTime*Speed, so the motion ignores timeScale. At 60
				// fps with Speed 1, about 1.7% of the remaining gap closes each frame.
				transform.position = Vector3.Lerp(transform.position, 
				                                  camera.Position.position + Vector3.left * Distance,
	    		                                  Time.unscaledDeltaTime * Speed);
			}
		}
	}
}
