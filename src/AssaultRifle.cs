/*
 * Fires a single hitscan round per shot. It takes one round from the manager, raycasts from the
 * muzzle toward the aim point, shows a two-point line trace for ShowTime seconds, spawns an impact
 * effect and calls every IHitHandler on the struck collider. When a network object exists, the
 * shot is written as start, end and normal and sent unreliably. Remote copies replay it through
 * the reader overload of Shoot, which draws the trace and effect without raycasting or applying
 * damage. An empty magazine plays an empty sound and sends a separate message with no payload.
 */
using UnityEngine;
using System.Collections;

namespace Oblerio {

	public class AssaultRifle : BaseWeapon {

		public LineRenderer BulletTrace;
		private WaitForSeconds show_wait;
		public float ShowTime = 0.2f;

		void Start () {
			// show_wait is built once here and reused by both Shoot paths, so changing ShowTime
			// after Start has no effect.
			show_wait = new WaitForSeconds(ShowTime);
		}

		void OnDisable () {
			// Deactivating the weapon stops its coroutines before they can hide the trace, so the
			// trace is hidden here.
			BulletTrace.enabled = false;
		}

		protected override IEnumerator Shoot (Vector3 from_pos, Vector3 to_pos) {

			// ConsumeAmmo returns the rounds actually taken, so 0 means nothing was left to fire.
			var ammo = Manager.ConsumeAmmo(1);

			if (ammo == 0) {

                PlaySound(EmptySounds);
                if (Manager.net != null) {

                    writer = Manager.net.InitWriter(NetworkMessageType.ShootAssaultRifleEmpty);
                    Manager.net.SendUnReliable(writer.AsArray());
                }
                yield break;
			}

			PlaySound(ShootSounds);
			StartCoroutine(FlashLight());

			var direction = (to_pos - from_pos).normalized;
			BulletTrace.SetPosition(0, from_pos);
			BulletTrace.enabled = true;

			if (Manager.net != null) {

				writer = Manager.net.InitWriter(NetworkMessageType.ShootAssaultRifle);
				writer.Write(from_pos);
			}

			RaycastHit hit;
			var is_hit = Physics.Raycast(from_pos, direction, out hit);
			if (!is_hit) {

				// A miss ends the trace 100 units along the aim direction. The zero normal sent
				// with it tells receivers not to spawn an impact effect.
				BulletTrace.SetPosition(1, from_pos + direction * 100f);

				if (writer != null) {

					writer.Write(from_pos + direction * 100f);
					writer.Write(Vector3.zero);
				}
			}
			else {

				BulletTrace.SetPosition(1, hit.point);
				CreateHit(hit.point, hit.normal);

				if (writer != null) {

					writer.Write(hit.point);
					writer.Write(hit.normal);
				}
				if (ValidToApplyHit (hit.collider)) {
					IHitHandler [] hitHandlers = hit.collider.GetComponents<IHitHandler> ();
					foreach (var hit_handler in hitHandlers) {
						// Damage is fixed at 1, and the direction passed is the unnormalized
						// vector from muzzle to aim point.
						hit_handler.ApplyHit (GetInstanceID (), HitSourceType.PlayerShoot, from_pos, to_pos - from_pos, hit.point, 1);
					}
				}
			}

			// The payload is start, end, then normal, which is the exact order the reader overload
			// reads back.
			if (Manager.net != null) {
				Manager.net.SendUnReliable(writer.AsArray());
			}

			yield return show_wait;

			BulletTrace.enabled = false;
		}

		public override void ListenRemoteEvents (NetworkObject net) {
			net.AddMessageHandler(NetworkMessageType.ShootAssaultRifle, OnRemoteShoot);
            net.AddMessageHandler(NetworkMessageType.ShootAssaultRifleEmpty, OnRemoteEmpty);
        }

		void OnRemoteShoot (PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader) {

			StartCoroutine(Shoot(reader));
		}

        void OnRemoteEmpty(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {

            Debug.Log("ShootAssaultRifleEmpty");
            HudLogCanvas.Write("ShootAssaultRifleEmpty");
            PlaySound(EmptySounds);
        }

        IEnumerator Shoot (TpsNetworkReader reader) {

			var pos1 = reader.ReadVector3();
			var pos2 = reader.ReadVector3();
			var norm = reader.ReadVector3();

			BulletTrace.SetPosition(0, pos1);
			BulletTrace.SetPosition(1, pos2);
			BulletTrace.enabled = true;

			// A zero normal is the miss marker written by the local Shoot, so no impact effect is
			// spawned for it.
			if (norm.x != 0 || norm.y != 0 || norm.z != 0) {

				CreateHit(pos2, norm);
			}

			PlaySound(ShootSounds);

			yield return show_wait;

			BulletTrace.enabled = false;
		}
	}
}
