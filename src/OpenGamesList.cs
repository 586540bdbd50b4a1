/*
 * Keeps one button per open game reported by GameDiscovery. At Start it adds buttons for games
 * already known, then follows the create and remove events. Buttons are stored by game IP, which
 * is how removal finds them. The handlers are detached in OnDestroy so discovery stops calling
 * into a destroyed list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio { 
	public class OpenGamesList : MonoBehaviour
	{
		public GameObject ButtonPrefab;

		GameDiscovery discovery;
		Dictionary<string, StartGameButton> buttons = new Dictionary<string, StartGameButton>();
	 

		void Start()
		{
			discovery = FindObjectOfType<GameDiscovery>();

			foreach (KeyValuePair<string, GameDiscovery.OpenGame> kvp in discovery.OpenGames)
			{
				GameCreated(kvp.Value);
			}

			discovery.GameCreated += GameCreated;
			discovery.GameRemoved += GameRemoved;
		}


		void OnDestroy()
		{
			if (discovery != null)
			{
				discovery.GameCreated -= GameCreated;
				discovery.GameRemoved -= GameRemoved;
			}
		}


		void GameCreated(GameDiscovery.OpenGame game)
		{
			var button = Instantiate(ButtonPrefab).GetComponent<StartGameButton>();
			// Passing false keeps the prefab's local layout instead of preserving its world
			// position under the new parent.
			button.transform.SetParent(transform, false);
			button.name = game.Name;
			buttons[game.IP] = button;
		}

		void GameRemoved(GameDiscovery.OpenGame game)
		{
			Debug.Log("[OpenGamesList] GameRemoved: " + game.Name + " (" + game.IP + ")");
			if (buttons.ContainsKey(game.IP))
			{
				GameObject.Destroy(buttons[game.IP].gameObject);
				buttons.Remove(game.IP);
			}
		}
	}
}
