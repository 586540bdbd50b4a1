/*
 * Keeps one pooled ammo pickup at the spawner's position. The first one appears after Delay
 * seconds. Each time it is collected, the spawner forgets it, raises its own OnPickuped and
 * schedules the next one Interval seconds later. Disabling the spawner returns a waiting pickup to
 * the pool and drops its subscription.
 */
using UnityEngine;

namespace Oblerio
{
    public class AmmoPickupSpawner : MonoBehaviour
    {
        const string PrefabName = "AmmoPickup";

        public int AmmoCount;
        public float Delay;
        public float Interval;

        public event System.Action<AmmoPickupSpawner> OnPickuped;

        AmmoPickup spawned_pickup;



        void Start()
        {
            // A Delay of zero or less spawns in Start itself rather than through Invoke.
            if (Delay > 0f)
            {
                Invoke("Spawn", Delay);
            }
            else
            {
                Spawn();
            }
        }

        void OnDisable()
        {
            if (spawned_pickup != null)
            {
                spawned_pickup.Release();
                spawned_pickup.OnPickuped -= OnAmmoPickuped;
                spawned_pickup = null;
            }
        }

        void Spawn()
        {
            // Each pooled pickup gets this spawner's AmmoCount, overriding the prefab default of
            // 30.
            spawned_pickup = (AmmoPickup)PoolManager.Pool(PrefabName, transform.position, transform.rotation);
            spawned_pickup.AmmoCount = AmmoCount;
            spawned_pickup.OnPickuped += OnAmmoPickuped;
        }

        void OnAmmoPickuped(BasePickup pickup)
        {
            pickup.OnPickuped -= OnAmmoPickuped;
            spawned_pickup = null;

            Invoke("Spawn", Interval);

            if (OnPickuped != null)
            {
                OnPickuped(this);
            }
        }
        
        void OnDrawGizmos()
        {
            Gizmos.color = new Color(1, 1, 0.5f, 0.5f);
            Gizmos.DrawCube(transform.position + Vector3.up, Vector3.one * 2);
        }
    }
}
