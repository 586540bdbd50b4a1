/*
 * A menu button whose only visible effect is an image that starts hidden, is shown while the
 * button has focus, and is hidden again when focus leaves.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio { 
	public class ComingSoonButton : MenuButton
	{
		public Image Image;


		void Awake()
		{
			Image.gameObject.SetActive(false);
		}


		protected override void OnFocus()
		{
			Image.gameObject.SetActive(true);
		}

		protected override void OnUnfocus()
		{
			Image.gameObject.SetActive(false);
		}
	}
}
