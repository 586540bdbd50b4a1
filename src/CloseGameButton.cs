/*
 * On click, switches to the scene named in Level. It disables itself first, so repeat clicks do
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio { 
	public class CloseGameButton : MenuButton {

		public string Level;

		protected override void OnClick()
		{
			if (!enabled)
			{
				return;
			}

			enabled = false;
			Game.ChangeScene(Level);
		}
	}
}
