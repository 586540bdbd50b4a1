/*
 * Local player's weapon manager. Awake instantiates the weapons prefab under this object, collects
 * every child BaseWeapon, links each one to this manager and player, and leaves only the first
 * active. Start fetches the input actions, waits two frames, picks up the network object, begins
 * tracking ammo for the aim marker and finally sets ready. Only after that does Update cycle
 * weapons and forward the shoot action. Ammo is a single pool shared by all weapons, and every
 * change raises OnAmmoCountChanged.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Oblerio {

	public class WeaponManagerLocal : WeaponManager {

		public event Action<WeaponManager, BaseWeapon, int> WeaponChanged;

		public event Action<WeaponManagerLocal, int> OnAmmoCountChanged;

		[HideInInspector]
		public LocalPlayer player;

		[HideInInspector]
		public List<BaseWeapon> Weapons;

		[HideInInspector]
		public BaseWeapon CurrentWeapon;

		public PlayerInputAction ShootAction;
		public PlayerInputAction SwitchAction;

		int current_weapon;

		bool ready;

		int ammo_count = 100;

		void Awake () {
			
			player = GetComponent<LocalPlayer>();

			var weapons = Instantiate(WeaponsPrefab);
			weapons.transform.SetParent(transform, false);

			Weapons = new List<BaseWeapon>(GetComponentsInChildren<BaseWeapon>());
			// current_weapon is still 0, so the first weapon found becomes current, and the prefab
			// must contain at least one BaseWeapon.
			CurrentWeapon = Weapons[current_weapon];

			foreach (var weapon in Weapons) {
				weapon.Manager = this;
				weapon.Player = player;

				weapon.gameObject.SetActive(false);
			}

			CurrentWeapon.gameObject.SetActive(true);
		}

		IEnumerator Start () {

			ShootAction = PlayerInput.GetAction("Shoot");
			SwitchAction = PlayerInput.GetAction("SwitchWeapon");

			// Update does nothing until these two frames pass and ready is set.
			yield return null;
			yield return null;

			net = GetComponent<NetworkObject>();
			init_aim();
			
			ready = true;
		}

		void Update () {

			if (ready) {

				if (SwitchAction.WasPressed) {
					NextWeapon();
				}

				CurrentWeapon.OnUpdate(ShootAction);
			}
		}

		void NextWeapon () {

			CurrentWeapon.gameObject.SetActive(false);

			current_weapon += 1;
			// The index wraps past the last weapon; for example, with 3 weapons, index 2 moves to
			// 0.
			if (current_weapon == Weapons.Count) {
				current_weapon = 0;
			}

			CurrentWeapon = Weapons[current_weapon];

			CurrentWeapon.gameObject.SetActive(true);

			if (WeaponChanged != null) {
				WeaponChanged(this, Weapons[current_weapon], current_weapon);
			}
		}

		public void Stop () {
			enabled = false;
		}

		public int AmmoCount {
			get {
				return ammo_count;
			}
		}

		public override int ConsumeAmmo (int count) {

			if (count == 0) {
				return 0;
			}

			var consumed = 0;
			// This is a partial grant: with 3 left and 5 requested, 3 are returned and the pool
			// drops to 0.
			if (ammo_count >= count) {
				ammo_count -= count;
				consumed = count;
			}
			else {
				consumed = ammo_count;
				ammo_count = 0;
			}

			if (OnAmmoCountChanged != null) {
				// The event receives minus the consumed count, such as -3, and it still fires with
				// 0 when nothing was left.
				OnAmmoCountChanged(this, -consumed);
			}

			return consumed;
		}

		public void AddAmmo (int count) {

			ammo_count += count;

			if (OnAmmoCountChanged != null) {
				OnAmmoCountChanged(this, count);
			}
		}

		public void SetAmmo (int count) {

			ammo_count = count;

			if (OnAmmoCountChanged != null) {
				// Unlike AddAmmo, this passes the new total rather than a difference.
				OnAmmoCountChanged(this, count);
			}
		}

		void init_aim () {
			var shoot = FindObjectOfType<WeaponManagerLocal>();
			shoot.OnAmmoCountChanged += onAmmoCountChanged;

			// A single call with a difference of 0 syncs the aim marker with the starting ammo.
			onAmmoCountChanged(this, 0);
		}

		private void onAmmoCountChanged (WeaponManagerLocal shoot, int diff) {
			// The aim marker is shown while any ammo remains and hidden at zero. The activeSelf
			// checks skip SetActive when the state already matches.
			if (shoot.AmmoCount > 0 && !player.Camera.Aim.gameObject.activeSelf) {
				player.Camera.Aim.gameObject.SetActive(true);
			}

			if (shoot.AmmoCount == 0 && player.Camera.Aim.gameObject.activeSelf) {
				player.Camera.Aim.gameObject.SetActive(false);
			}
		}
	}
}
