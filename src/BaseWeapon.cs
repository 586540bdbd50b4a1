/*
 * Base for weapons driven by a manager. Each frame the manager passes the shoot action to
 * OnUpdate, which starts the subclass Shoot coroutine from the muzzle toward the player's aim
 * marker once the fire interval has passed and time is not paused. Helpers play a random clip on
 * the manager's shared audio source, light the muzzle flash for one frame, pool an impact effect
 * and decide which colliders receive damage. Manager and Player must be set before OnUpdate or
 * ValidToApplyHit runs; the remote manager sets only Manager.
 */
using UnityEngine;
using System.Collections;

namespace Oblerio {

	public abstract class BaseWeapon : MonoBehaviour {

		[HideInInspector]
		public WeaponManager Manager;

		[HideInInspector]
		public LocalPlayer Player;

		public float Frequency = 1f;

		protected float last_fire_time;

		protected TpsNetworkWriter writer;

		public string HitPrefabName;

		public AudioClip[] EmptySounds;
		public AudioClip[] ShootSounds;

		protected abstract IEnumerator Shoot (Vector3 from_pos, Vector3 to_pos);

		public abstract void ListenRemoteEvents (NetworkObject net);

		public virtual void OnUpdate (PlayerInputAction shoot_action) {

			if (shoot_action.IsPressed) {

				// The interval is 1/Frequency seconds: Frequency 4 allows a shot every 0.25 s, and
				// Frequency 0 gives an infinite interval, so the weapon never fires.
				if (Time.time > last_fire_time + 1f/Frequency) {

					if (Time.timeScale > 0f) {

						// last_fire_time moves only when a shot actually starts, so holding the
						// trigger while paused does not delay the next shot.
						last_fire_time = Time.time;
						StartCoroutine(Shoot(Manager.BulletSpawnPosition.position, Player.Camera.Aim.transform.position));
					}
				}
			}
		}

		protected void PlaySound (AudioClip[] clips) {

			if (Manager.AudioSource.isPlaying) {
				Manager.AudioSource.Stop();
			}

			// The integer overload of Random.Range excludes its upper bound, so every index is
			// valid for a non-empty array.
			var clip_index = UnityEngine.Random.Range(0, clips.Length);

			Manager.AudioSource.PlayOneShot(clips[clip_index]);
		}

		protected IEnumerator FlashLight () {

			Manager.MuzleFlashLight.enabled = true;
			yield return null;
			Manager.MuzleFlashLight.enabled = false;
		}

		protected void CreateHit (Vector3 pos, Vector3 normal) {

			// The effect sits a tenth of a unit off the surface along the normal, with its forward
			// axis pointing along the normal.
			PoolManager.Pool(HitPrefabName, pos + normal/10f, Quaternion.LookRotation(normal));
		}
		protected bool ValidToApplyHit (Collider collider) {
			// Hits on the local player and on same-team remote players are ignored; outside team
			// rooms both teams are None, which is no team. RemotePlayer colliders need a TeamPlayer.
			return !collider.CompareTag ("Player") && !(collider.CompareTag ("RemotePlayer") && Player.Team.TeamID != RoomObjectID.None && collider.GetComponent<TeamPlayer> ().TeamID == Player.Team.TeamID);
		}
	}
}
