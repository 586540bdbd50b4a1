/*
 * Trigger that hits the player with DamageAmount, 999 by default, as an environment laser hit
 * coming from this object.
 */
using UnityEngine;

namespace Oblerio
{
    public class LaserDamage : MonoBehaviour
    {
        public int DamageAmount = 999;
        void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;

            var playerHealth = other.GetComponent<PlayerHealth>();
            playerHealth.ApplyHit(GetInstanceID(), HitSourceType.EnvironmentLaser, transform.position, Vector3.zero, transform.position, DamageAmount);
        }
    }
}
