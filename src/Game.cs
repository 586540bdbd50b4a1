using System;
using UnityEngine.SceneManagement;

namespace Oblerio
{
	/// <summary>
	/// Scene changes of the game; OnChangeScene is raised before each load.
	/// </summary>
	public static class Game
	{
		public static event Action OnChangeScene;

		public static void ChangeScene(string name)
		{
			RaiseChangeScene();
			SceneManager.LoadScene(name);
		}

		/// <summary>
		/// Loads the scene after the active one in the build order.
		/// </summary>
		public static void NextScene()
		{
			RaiseChangeScene();
			SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
		}

		public static void ReloadScene()
		{
			ChangeScene(SceneManager.GetActiveScene().name);
		}

		static void RaiseChangeScene()
		{
			if (OnChangeScene != null)
				OnChangeScene();
		}
	}
}
