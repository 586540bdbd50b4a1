/*
 * Acts as an out-of-bounds volume: anything that touches it, by solid collision or by trigger, has
 * its BasePickup reset if it carries one.
 */
using Oblerio;
using UnityEngine;

namespace Oblerio
{
    public class BoundingArea : MonoBehaviour
    {
        public BoundingArea()
        {
        }

        void OnCollisionEnter(Collision collision)
        {
            collided(collision.gameObject);
        }

        void OnTriggerEnter(Collider other)
        {
            collided(other.gameObject);
        }

        void collided(GameObject other)
        {
            var pickup = other.GetComponent<BasePickup>();
            if (pickup != null) pickup.Reset();
        }
    }
}
