/*
 * Gives its AmmoCount to the player that touches it, then lets the base pickup finish collecting
 * it; Release stops any Rigidbody motion before the base release runs.
 */
using UnityEngine;

namespace Oblerio
{
    public class AmmoPickup : BasePickup
    {
        public int AmmoCount = 30;

        Rigidbody rigidbody;

        protected virtual void Awake()
        {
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

        protected override void ColliderWithPlayer(GameObject other)
        {
            // The touching object must carry a WeaponManagerLocal, and ammo is added before the
            // base handler runs.
            other.GetComponent<WeaponManagerLocal>().AddAmmo(AmmoCount);
            base.ColliderWithPlayer(other);
        }
    }
}
