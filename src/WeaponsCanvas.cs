/*
 * Shows weapon icons for ShowTimeout seconds, with the current weapon in ActiveColor and the
 * others in InactiveColor, then hides them. It reacts to the local manager's weapon switches and
 * to ammo gains. The initial display and ammo gains also show the gamepad icon. Each trigger stops
 * the previous display coroutine before starting a new one, so only one runs at a time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Oblerio {

	public class WeaponsCanvas : MonoBehaviour {

		public Color ActiveColor;
		public Color InactiveColor;

		public WeaponManagerLocal Weapons;

		public GameObject GamepadIcon;
		public Image[] Icons;

		public float ShowTimeout = 1f;
		private WaitForSeconds show_wait;
		private Coroutine show_coroutine;

		private int current_weapon_index;

		IEnumerator Start () {
		
			show_wait = new WaitForSeconds(ShowTimeout);

			Weapons.WeaponChanged += WeaponChanged;
			Weapons.OnAmmoCountChanged += AmmoCountChanged;

			yield return null;

			if (Weapons.AmmoCount > 0) {
				show_coroutine = StartCoroutine(show_icons(true));
			}
			else {
				// With no ammo at start, the icons begin hidden.
				hide_icons ();
			}
		}

		private void AmmoCountChanged (WeaponManagerLocal weapons, int dif) {
			// Only gains show the icons; consuming ammo reports zero or a negative difference and
			// is ignored.
			if (dif > 0) {
				if (show_coroutine != null) {
					StopCoroutine(show_coroutine);
				}
				show_coroutine = StartCoroutine(show_icons(true));
			}
		}

		private void WeaponChanged (WeaponManager weapons, BaseWeapon weapon, int index) {

			if (show_coroutine != null) {
				StopCoroutine(show_coroutine);
			}

			current_weapon_index = index;
			// A switch shows the icons without turning the gamepad icon on, but leaves it visible
			// if it is already on, until hide_icons runs at the timeout.
			show_coroutine = StartCoroutine(show_icons(false));
		}

		IEnumerator show_icons (bool show_gamepad) {

			for (var i = 0; i < Icons.Length; i += 1) {
				var img = Icons[i];
				// The icon at the current weapon's index gets ActiveColor; it stays 0 until the
				// first switch event arrives.
				img.color = i == current_weapon_index ? ActiveColor : InactiveColor;
				img.enabled = true;
			}

			if (show_gamepad) {
				GamepadIcon.SetActive(true);
			}

			yield return show_wait;

			hide_icons();
		}

		void hide_icons () {
			foreach (var item in Icons) {
				item.enabled = false;
			}

			GamepadIcon.SetActive(false);
		}
	}
}
