/*
 * On Escape, hides one menu object and shows another. It also moves the player camera back to x
 * and y zero, keeping its depth, and plays a click sound.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio { 
	public class ExitMenu : MonoBehaviour {

		public GameObject OpenMenu;
		public GameObject CloseMenu;


		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
		    	PlayerCamera camera = FindObjectOfType<PlayerCamera>();
				if (camera != null)
			    {
			    	camera.transform.position = new Vector3(0, 0, camera.transform.position.z);
			    }

				CloseMenu.SetActive(false);
				OpenMenu.SetActive(true);
				SoundManager.Play("Click_Electronic_11");
			}
		}
	}
}
