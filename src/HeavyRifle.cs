/*
 * Heavy shot that takes up to five rounds per trigger pull and scales damage by how many it got.
 * The local path raycasts toward the aim point, sends start, end and normal when a network object
 * exists, applies hits, then runs ShowTrace. The remote path reads the same three vectors and runs
 * only ShowTrace. ShowTrace draws the line, spawns an impact effect when the normal is non-zero,
 * and narrows the line to zero over about two thirds of a second. Because the impact effect is
 * created inside ShowTrace, local and remote shots share that step.
 */
using UnityEngine;
using System.Collections;

namespace Oblerio {

	public class HeavyRifle : BaseWeapon {

		public LineRenderer BulletTrace;
		private WaitForSeconds show_wait;

		public float StartWidth;
		public float EndWidth;

		void OnDisable () {
			BulletTrace.enabled = false;
		}

		IEnumerator ShowTrace (Vector3 pos1, Vector3 pos2, Vector3 norm) {

			// The width is reset on every shot because the previous fade left it near zero.
			BulletTrace.SetWidth(StartWidth, EndWidth);
			BulletTrace.SetPosition(0, pos1);
			BulletTrace.SetPosition(1, pos2);
			BulletTrace.enabled = true;

			if (norm.x != 0 || norm.y != 0 || norm.z != 0) {
				CreateHit(pos2, norm);
			}
			else {
				Debug.Log("ShowTrace: normal == zero");
			}

			var t = 0f;
			while (t < 1f) {
				BulletTrace.SetWidth(Mathf.Lerp(StartWidth, 0, t), Mathf.Lerp(EndWidth, 0, t));
				yield return null;
				// t advances by 1.5 per second, so the fade lasts about 1/1.5 ≈ 0.67 s before the
				// trace is hidden.
				t += Time.deltaTime * 1.5f;
			}

			BulletTrace.enabled = false;
		}

		protected override IEnumerator Shoot (Vector3 from_pos, Vector3 to_pos) {

			// With the local manager this returns 5 when enough ammo remains, otherwise whatever
			// is left; for example, 3 when only 3 remain.
			var ammo = Manager.ConsumeAmmo(5);

			if (ammo == 0) {

                PlaySound(EmptySounds);
                if (Manager.net != null)
                {
                    writer = Manager.net.InitWriter(NetworkMessageType.ShootHeavyRifleEmpty);
                    Manager.net.SendUnReliable(writer.AsArray());
                }
                yield break;
			}

            PlaySound(ShootSounds);

			var direction = (to_pos - from_pos).normalized;
			var norm = Vector3.zero;
			Vector3 pos2;

			if (Manager.net != null) {

				writer = Manager.net.InitWriter(NetworkMessageType.ShootHeavyRifle);
				writer.Write(from_pos);
			}

			RaycastHit hit;
			var is_hit = Physics.Raycast(from_pos, direction, out hit);
			if (!is_hit) {

				// On a miss, the normal stays zero, so ShowTrace skips the impact effect.
				pos2 = from_pos + direction * 100f;

				if (writer != null) {

					writer.Write(from_pos + direction * 100f);
					writer.Write(Vector3.zero);
				}
			}
			else {

				pos2 = hit.point;
				norm = hit.normal;
			
				if (writer != null) {

					writer.Write(hit.point);
					writer.Write(hit.normal);
				}

				if (ValidToApplyHit (hit.collider)) {
					IHitHandler [] hitHandlers = hit.collider.GetComponents<IHitHandler> ();
					foreach (var hit_handler in hitHandlers) {
						// Damage is the consumed count plus one: a full shot deals 5 + 1 = 6, and
						// a shot with 3 rounds left deals 4.
						hit_handler.ApplyHit(GetInstanceID(), HitSourceType.PlayerShoot, from_pos, to_pos - from_pos, hit.point, ammo + 1);
					}
				}
			}

			if (Manager.net != null) {
				Manager.net.SendUnReliable(writer.AsArray());
			}

			// Yielding the ShowTrace enumerator runs it as a nested coroutine, so this shot
			// finishes only after the fade.
			yield return ShowTrace(from_pos, pos2, norm);
		}

		public override void ListenRemoteEvents (NetworkObject net) {

			net.AddMessageHandler(NetworkMessageType.ShootHeavyRifle, OnRemoteShoot);
            net.AddMessageHandler(NetworkMessageType.ShootHeavyRifleEmpty, OnRemoteEmpty);
        }

		void OnRemoteShoot (PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader) {

			StartCoroutine(Shoot(reader));
		}

        void OnRemoteEmpty(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {

            PlaySound(EmptySounds);
        }

        IEnumerator Shoot (TpsNetworkReader reader) {

			var pos1 = reader.ReadVector3();
			var pos2 = reader.ReadVector3();
			var norm = reader.ReadVector3();

			PlaySound(ShootSounds);

			yield return ShowTrace (pos1, pos2, norm);
		}
	}
}
