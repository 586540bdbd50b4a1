/*
 * Pooled explosion that plays its sound on activation and delivers a hit to every IHitHandler on
 * colliders within Radius. A collider is hit only when a straight ray from the centre reaches it
 * first. Damage falls off as Damage divided by the distance to the collider's transform.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Oblerio
{
    public class Explosion : AutoReleasePoolItem
    {
        public String SoundName;
        public float Radius = 5;
        public float Power = 10;
        public float Damage = 10;

        public override void Activate()
        {
            base.Activate();

            SoundManager.Play(SoundName, transform.position);

            // A zero Radius skips the hit pass, so only the sound plays.
            if (Radius == 0) return;

            RaycastHit hit;
            Collider[] overlaps = Physics.OverlapSphere(transform.position, Radius);
            foreach (var col in overlaps)
            {
                if (col.gameObject == gameObject) continue;
                
                var handlers = col.GetComponents<IHitHandler>();
                if (handlers.Length == 0) continue;

                var dir = col.transform.position - transform.position;
                bool result = Physics.Raycast(transform.position, dir, out hit);
                // The hit counts only if the ray's first collider is this one, so anything in
                // between shields it.
                if (!result || hit.collider != col) continue;

                var dist = Vector3.Distance(col.transform.position, transform.position);
                // For example, Damage 10 at 4 units gives 2.5, which the int cast truncates to 2.
                // Closer than 1 unit, the damage exceeds Damage.
                var damage = dist > 0 ? Damage / dist : Damage;

                foreach (var handler in handlers)
                {
                    handler.ApplyHit(0, HitSourceType.Explosion, transform.position, dir, col.transform.position, (int)damage);
                }
            }
        }
    }
}
