/*
 * Forwards hits on this collider to the PlayerHealth on this object or a parent, and returns its
 * result.
 */
using UnityEngine;

namespace Oblerio
{
    public class PlayerHitHandler : MonoBehaviour, IHitHandler
    {
        PlayerHealth health;

        private void Awake()
        {
            health = GetComponentInParent<PlayerHealth>();
        }

        public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int damage_amount)
        {
            return health.ApplyHit(source_id, source_type, source, direction, point, damage_amount);
        }
    }
}
