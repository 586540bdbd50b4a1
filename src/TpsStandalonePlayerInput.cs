using UnityEngine;

namespace Oblerio
{
	public class TpsStandalonePlayerInput : StandalonePlayerInput
	{
		void Awake()
		{
			// A scene that holds this object, loaded again, brings a copy; the one kept from before stays.
			if (FindObjectsOfType<PlayerInput>().Length > 1)
			{
				Destroy(gameObject);
				return;
			}
			// Kept across scene loads so the spawner's search finds it in later scenes.
			DontDestroyOnLoad(this.gameObject);
			action_set = new TpsPlayerActions(this);
		}
	}
}
