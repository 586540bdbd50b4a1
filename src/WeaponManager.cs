/*
 * Base weapon manager holding the muzzle point, flash light, shared audio source, weapons prefab
 * and network object that weapons use. Its ConsumeAmmo grants every request in full.
 */
using UnityEngine;

namespace Oblerio {
	public class WeaponManager : MonoBehaviour {

		public Transform BulletSpawnPosition;

		public Light MuzleFlashLight;
		public AudioSource AudioSource;

		public GameObject WeaponsPrefab;

		[HideInInspector]
		public NetworkObject net;

		public virtual int ConsumeAmmo (int count) {

			return count;
		}
	}
}
