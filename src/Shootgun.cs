/*
 * Spread shot that fires one pellet per BulletTraces entry. It asks the manager for that many
 * rounds and fires as many pellets as it got, each along the aim direction offset by up to Spread
 * on every axis. Every pellet raycasts, draws its own trace, spawns an impact effect on a hit and
 * calls the struck collider's IHitHandlers with a fixed damage. The network message carries the
 * start point, the pellet count, then an end point and normal per pellet. The remote overload
 * reads the count, caps it to its trace array and redraws the same pellets.
 */
using UnityEngine;
using System.Collections;

namespace Oblerio {

	public class Shootgun : BaseWeapon {

		public LineRenderer[] BulletTraces;
		private WaitForSeconds show_wait;

		public float Spread = 1f;
		public float ShowTime = 0.1f;

		private float HitDamage = 1f;

		void Start () {

			// HitDamage becomes 2 here, replacing its initializer, so each pellet deals 2.
			HitDamage = 2;
			show_wait = new WaitForSeconds(ShowTime);
		}

		void OnDisable () {

			foreach (var trace in BulletTraces) {

				trace.enabled = false;
			}
		}

		protected override IEnumerator Shoot (Vector3 from_pos, Vector3 to_pos) {

			// One round is requested per trace, so with the managers shown ammo never exceeds
			// BulletTraces.Length and indexing BulletTraces[i] below stays in range.
			var ammo = Manager.ConsumeAmmo(BulletTraces.Length);

			if (ammo == 0) {

                PlaySound(EmptySounds);
                if (Manager.net != null)
                {

                    writer = Manager.net.InitWriter(NetworkMessageType.ShootShootgunEmpty);
                    Manager.net.SendUnReliable(writer.AsArray());
                }
                yield break;
			}

            PlaySound(ShootSounds);

			var direction = (to_pos - from_pos).normalized;

			if (Manager.net != null) {

				writer = Manager.net.InitWriter(NetworkMessageType.ShootShootgun);
				writer.Write(from_pos);
				// The count written is the number of rounds actually consumed, and it equals the
				// number of end and normal pairs that follow.
				writer.Write(ammo);
			}

			for (var i = 0; i < ammo; i += 1) {

				// dir is not renormalized after the offset, so a missing pellet's trace ends at
				// 100 times its length rather than exactly 100 units away.
				var dir = direction + new Vector3(UnityEngine.Random.Range(-Spread, Spread), UnityEngine.Random.Range(-Spread, Spread), UnityEngine.Random.Range(-Spread, Spread));

				RaycastHit hit;
				var is_hit = Physics.Raycast(from_pos, dir, out hit);

				var trace = BulletTraces[i];
				trace.SetPosition(0, from_pos);
				trace.enabled = true;
				
				if (!is_hit) {

					trace.SetPosition(1, from_pos + dir * 100f);

					if (writer != null) {

						writer.Write(from_pos + dir * 100f);
						writer.Write(Vector3.zero);
					}
				}
				else {

					trace.SetPosition(1, hit.point);
					CreateHit(hit.point, hit.normal);

					if (writer != null) {

						writer.Write(hit.point);
						writer.Write(hit.normal);
					}

					if (ValidToApplyHit (hit.collider)) {

						IHitHandler [] hitHandlers = hit.collider.GetComponents<IHitHandler> ();
						foreach (var hit_handler in hitHandlers) {
							// Every pellet that hits a valid collider calls its handlers, so a
							// target struck by several pellets takes the damage several times.
							hit_handler.ApplyHit(GetInstanceID(), HitSourceType.PlayerShoot, from_pos, to_pos - from_pos, hit.point, (int)HitDamage);
						}
					}
				}
			}

			if (Manager.net != null) {
				Manager.net.SendUnReliable(writer.AsArray());
			}

			yield return show_wait;

			foreach (var trace in BulletTraces) {
				trace.enabled = false;
			}
		}

		IEnumerator Shoot (TpsNetworkReader reader) {

			var pos1 = reader.ReadVector3();
			// Capping the count keeps BulletTraces[i] in range when the sender reports more
			// pellets than there are traces. Any extra end and normal pairs are left unread.
			var count = Mathf.Min(reader.ReadInt32(), BulletTraces.Length);
			
			for (var i = 0; i < count; i += 1) {

				var trace = BulletTraces[i];
				var pos2 = reader.ReadVector3();
				var norm = reader.ReadVector3();

				trace.SetPosition(0, pos1);
				trace.SetPosition(1, pos2);

				trace.enabled = true;

				if (norm.x != 0 || norm.y != 0 || norm.z != 0) {

					CreateHit(pos2, norm);
				}
			}

			PlaySound(ShootSounds);

			yield return show_wait;

			// All traces are hidden, including ones this shot did not enable.
			foreach (var trace in BulletTraces) {
				
				trace.enabled = false;
			}
		}

		public override void ListenRemoteEvents (NetworkObject net) {
		
			net.AddMessageHandler(NetworkMessageType.ShootShootgun, OnRemoteShoot);
            net.AddMessageHandler(NetworkMessageType.ShootShootgunEmpty, OnRemoteEmpty);
        }

		void OnRemoteShoot (PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader) {
			HudLogCanvas.Write("ShootShootgun");
			StartCoroutine(Shoot(reader));
		}

        void OnRemoteEmpty(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {   HudLogCanvas.Write("ShootShootgunEmpty");
            
            PlaySound(EmptySounds);
        }
	}
}
