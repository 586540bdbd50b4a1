/*
 * Pooled projectile pushed forward by a force each physics step until it collides. A collision
 * freezes its body, turns off its mesh and collider, spawns the named explosion from the pool and
 * damages a collider tagged Player. The bullet is released only after its trail or particles have
 * had time to fade. ActivateFirstTime caches the components once, and Activate resets them for
 * each reuse. A positive AutoReleaseTimeout also releases a bullet that hits nothing.
 */
using System.Collections;
using UnityEngine;

namespace Oblerio
{
    public class PhysicsBullet : PoolItem
    {
        protected Rigidbody rigidbody;
        protected MeshRenderer mesh;
        protected Collider collider;
        protected WaitForSeconds trail_wait;
        protected TrailRenderer trail;
        protected ParticleSystem particles;
        protected float trail_time;

        public float Speed;
        public string ExplosionPrefabName;
        public float AutoReleaseTimeout = 10;
        public int DamageToPlayer = 1;

        public override void Activate()
        {
            base.Activate();

            // Explode leaves the body kinematic with the mesh and collider off, so every reuse has
            // to switch them back on.
            rigidbody.isKinematic = false;
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
            mesh.enabled = true;
            collider.enabled = true;
            if(trail != null) trail.enabled = true;
            if(particles != null) particles.Play();

            if (AutoReleaseTimeout > 0) AutoRelease(AutoReleaseTimeout);
        }

        protected override void ActivateFirstTime()
        {
            base.ActivateFirstTime();
            rigidbody = GetComponent<Rigidbody>();
            trail = GetComponentInChildren<TrailRenderer>();
            particles = GetComponentInChildren<ParticleSystem>();
            mesh = GetComponentInChildren<MeshRenderer>();
            collider = GetComponent<Collider>();

            if (trail != null)
            {
                // The fade wait is the trail's time when there is a trail, otherwise the particle
                // system's duration; with neither, trail_wait stays null.
                trail_time = trail.time;
                trail_wait = new WaitForSeconds(trail_time);
            }
            else if (particles != null)
            {
                trail_time = particles.duration;
                trail_wait = new WaitForSeconds(trail_time);
            }
        }

        protected virtual void FixedUpdate()
        {
            if (!rigidbody.isKinematic)
            {
                // The force is applied every step, so the bullet keeps speeding up until it hits
                // something.
                rigidbody.AddForce(transform.forward * Time.fixedDeltaTime * Speed);
            }
        }

        protected virtual void OnCollisionEnter(Collision collision)
        {
            StartCoroutine(Explode());
            if (collision.collider.CompareTag("Player"))
            {
                // Expects an IHitHandler on the Player-tagged collider; the bullet's instance id
                // becomes the hit's source id.
                collision.collider.GetComponent<IHitHandler>().ApplyHit(GetInstanceID(), HitSourceType.EnemyShoot, transform.position, transform.forward, collision.contacts[0].point, DamageToPlayer);
            }
        }

        protected virtual IEnumerator Explode()
        {
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
            rigidbody.isKinematic = true;
            mesh.enabled = false;
            collider.enabled = false;

            if (!string.IsNullOrEmpty(ExplosionPrefabName))
            {
                PoolManager.Pool(ExplosionPrefabName, transform.position, Quaternion.identity);
            }

            if (trail != null)
            {
                // With a trail, it waits once for the trail to fade, hides the trail, then waits
                // again before releasing.
                yield return trail_wait;
                trail.enabled = false;
                yield return trail_wait;
            }
            else if (particles != null)
            {
                particles.Stop();
                yield return trail_wait;
            }
            else if (trail_wait != null)
            {
                yield return trail_wait;
            }

            Release();
        }
    }
}
