/*
 * Places an ammo pickup at this object's position whenever the local player's ammo reaches zero.
 * When the player body spawns, its weapon manager is stored. With SpawnOnLoad set, a coroutine
 * waits for that manager, subscribes to ammo changes and spawns at once if ammo is already zero;
 * after that, every change to zero spawns a pickup unless one is still waiting. The two flags
 * freeze the pickup's Rigidbody and disable its PhysicsBox while it waits, and restore both when
 * it is collected.
 */
using UnityEngine;
using System.Collections;

namespace Oblerio
{
    public class AmmoPickupSpawnerOnEmpty : MonoBehaviour
    {
        public int AmmoCount = 30;
        public bool SpawnOnLoad;
        public AmmoPickup SpawnedPickup;
        public bool RemoveRigidbody;
        public bool RemovePhysicsBox;

        public event System.Action<AmmoPickupSpawnerOnEmpty> OnPickuped;

        WeaponManagerLocal shoot;
        
        /// <summary>
        /// One cached one-second wait is reused for every yield in TrySpawn.
        /// </summary>
        WaitForSeconds wait1 = new WaitForSeconds(1);



        protected virtual void Awake()
        {
            FindObjectOfType<PlayerBodySpawn>().OnSpawn(PlayerBodySpawned);
        }

        void OnEnable()
        {
            if (SpawnOnLoad)
            {
                StartCoroutine(TrySpawn());
            }
        }

        void OnDisable()
        {
            if (shoot != null)
            {
                shoot.OnAmmoCountChanged -= OnAmmoCountChanged;
            }
            
            ReleasePickup();
        }

        public void ReleasePickup()
        {
            if (SpawnedPickup != null)
            {
                SpawnedPickup.OnPickuped -= OnPickup;
                SpawnedPickup.Release();
                SpawnedPickup = null;
            }
        }

        IEnumerator TrySpawn()
        {
            yield return wait1;

            // Polls once a second until PlayerBodySpawned has stored the weapon manager. Without
            // SpawnOnLoad this coroutine never runs, so nothing in this class subscribes to ammo
            // changes, and pickups appear only through outside Spawn calls.
            while (shoot == null)
            {
                yield return wait1;
            }

            shoot.OnAmmoCountChanged += OnAmmoCountChanged;

            if (SpawnedPickup == null && shoot.AmmoCount == 0)
            {
                Spawn();
            }
        }

        void PlayerBodySpawned(Player player)
        {
            // The spawned Player is cast to LocalPlayer to reach its weapon manager.
            shoot = (player as LocalPlayer).Shoot;
        }

        void OnAmmoCountChanged(WeaponManagerLocal shoot, int diff)
        {
            // The SpawnedPickup check keeps at most one pickup per spawner; the shoot parameter
            // shadows the field of the same name.
            if (shoot.AmmoCount == 0 && SpawnedPickup == null)
            {
                Spawn();
            }
        }

        void OnPickup(BasePickup pickup)
        {            
            pickup.OnPickuped -= OnPickup;
            SpawnedPickup = null;

            // Undoes the freeze applied in Spawn, so the collected pickup is moved by physics
            // again.
            if (RemoveRigidbody)
            {
                Rigidbody rb = pickup.GetComponent<Rigidbody>();
                rb.isKinematic = false;
                rb.useGravity = true;
            }

            if (RemovePhysicsBox)
            {
                PhysicsBox pb = pickup.GetComponent<PhysicsBox>();
                pb.enabled = true;
            }

            if (OnPickuped != null)
            {
                OnPickuped(this);
            }
        }

        public virtual void Spawn()
        {
            SpawnedPickup = (AmmoPickup)PoolManager.Pool("AmmoPickup", transform.position, transform.rotation);
            SpawnedPickup.AmmoCount = AmmoCount;
            SpawnedPickup.OnPickuped += OnPickup;
            if (RemoveRigidbody)
            {
                Rigidbody rb = SpawnedPickup.GetComponent<Rigidbody>();
                rb.isKinematic = true;
                rb.useGravity = false;
            }

            if (RemovePhysicsBox)
            {
                PhysicsBox pb = SpawnedPickup.GetComponent<PhysicsBox>();
                pb.enabled = false;
            }

        }

        void OnDrawGizmos()
        {
            Gizmos.color = new Color(1, 1, 0.5f, 0.5f);
            Gizmos.DrawCube(transform.position + Vector3.up, Vector3.one * 2);
        }
    }
}
