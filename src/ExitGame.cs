/*
 * Quits the application when Escape is pressed, playing a click sound first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio { 
	public class ExitGame : MonoBehaviour {

		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				SoundManager.Play("Click_Electronic_11");
				Application.Quit();
			}
		}
	}
}
