/*
 * Declares hit source kinds and two hit interfaces: one receives source id, origin, direction,
 * point and an integer amount, and the other takes a float amount.
 */
using UnityEngine;

namespace Oblerio {
	public enum HitSourceType {
		PlayerShoot,
		EnemyShoot,
		Explosion,
		EnvironmentLaser
	}

	public interface IHitHandler {

		bool ApplyHit (int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount);
	}

	public interface INetworkHit {

		void CmdHit (Vector3 source, Vector3 direction, Vector3 point, float amount);
	}
}
