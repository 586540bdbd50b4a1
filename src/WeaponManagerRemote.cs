/*
 * Weapon manager for a remote player. Awake takes the network object, instantiates the weapons
 * prefab under this object, and has each weapon register its network handlers so remote shots and
 * empty clicks are replayed. It also stores every weapon keyed by its GameObject name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Oblerio {
	public class WeaponManagerRemote : WeaponManager {

		public Dictionary<string, BaseWeapon> Weapons;

		void Awake () {
			
			net = GetComponent<NetworkObject>();

			var weapons = Instantiate(WeaponsPrefab);
			weapons.transform.SetParent(transform, false);

			Weapons = new Dictionary<string, BaseWeapon>();

			var weapons_array = GetComponentsInChildren<BaseWeapon>();
			foreach (var weapon in weapons_array) {
				weapon.Manager = this;
				weapon.ListenRemoteEvents(net);
				// Dictionary.Add throws if two weapons share a GameObject name.
				Weapons.Add(weapon.gameObject.name, weapon);
			}
		}
	}
}
