/*
 * Hit handler with a hit-point pool. Once hits bring the pool to zero or below, it instantiates
 * its explosion prefab at its own pose and destroys its object.
 */
using UnityEngine;

namespace Oblerio
{
    public class Explosive : MonoBehaviour, IHitHandler
    {
        [SerializeField]
        private GameObject ExplosionPrefab;

        [SerializeField]
        private int Health = 5;

        public virtual bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount)
        {
            // Already exploded: Destroy takes effect only at the end of the frame.
            if (Health <= 0) return false;
            Health -= amount;
            if (Health <= 0)
            {
                Explode();
                Destroy(gameObject);
                // Returns true only for the hit that set off the explosion.
                return true;
            }
            return false;
        }

        private void Explode()
        {
            Instantiate(ExplosionPrefab, transform.position, transform.rotation);
        }
    }
}
