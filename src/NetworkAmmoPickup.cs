/*
 * Networked ammo pickup that clears its Rigidbody velocities on release. On contact, it plays its
 * sound at its position and calls Pickup, unless the player already holds exactly 100 ammo.
 */
using UnityEngine;

namespace Oblerio
{
    public class NetworkAmmoPickup : NetworkPickup
    {
        Rigidbody rigidbody;

        protected override void Awake()
        {
            base.Awake();
            rigidbody = GetComponent<Rigidbody>();
        }

        public override void Release()
        {
            if (rigidbody != null)
            {
                rigidbody.velocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
            }

            base.Release();
        }

        /// <summary>
        /// This adds no ammo here and does not call the base collision handler.
        /// </summary>
        protected override void ColliderWithPlayer(GameObject other)
        {
            WeaponManagerLocal weapon = other.GetComponent<WeaponManagerLocal>();
            if (weapon.AmmoCount == 100)
            {
                return;
            }

            SoundManager.Play(SoundName, transform.position);
            Pickup();
        }
    }
}
