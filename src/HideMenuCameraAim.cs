/*
 * Hides the player camera's aim object as soon as the camera spawns.
 */
using UnityEngine;

namespace Oblerio
{
	public class HideMenuCameraAim : MonoBehaviour
	{
		void Start()
		{
	        FindObjectOfType<CameraSpawn>().OnSpawn(OnCameraSpawned);
		}

		private void OnCameraSpawned(PlayerCamera cam)
		{
			cam.Aim.gameObject.SetActive(false);
		}
	}
}
