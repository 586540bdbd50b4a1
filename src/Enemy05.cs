/*
 * Runs a hovering enemy that keeps its distance and fires pooled bullets on a timer. FixedUpdate
 * first applies a hover force from cast_sphere, even when there is no player. It then pushes
 * toward or away from the player outside the MinPlayerDist to MaxPlayerDist band. Update turns
 * RotationPivot toward the player and shoots once next_shoot has passed. ApplyHit scales down
 * damage from non-player sources; at zero health it spawns an explosion and calls OnDead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Oblerio
{
    public class Enemy05 : Enemy, IHitHandler
    {
        public Enemy01MovementSettings MovementSettings;

        [Serializable]
        public class Enemy01MovementSettings
        {
            public float Radius;
            public float Distance = 3f;
            public float Power = 10f;
            public float Speed = 10f;
            public float JumpPower = 10f;
            public float MaxSpeed = 10f;
        }

        public float RotateSpeed = 50f;
        public Transform RotationPivot;
        public float MinPlayerDist = 5f;
        public float MaxPlayerDist = 10f;
        public float MoveSpeed = 5f;
        public float ShootInterval = 3f;

        public GameObject ExplosionPrefab;

        /// <summary>
        /// Time of the next allowed shot; starting at 0 makes the first Update with a player shoot
        /// at once.
        /// </summary>
        float next_shoot = 0;
        RayHitComparer hitComparer = new RayHitComparer();
        Rigidbody rigidbody;
        Collider collider;
        EnemyHitMarker hit_marker;

        protected void Start()
        {
            rigidbody = GetComponent<Rigidbody>();
            hit_marker = GetComponent<EnemyHitMarker>();
        }

        public override void Activate()
        {
            base.Activate();
        }

        void FixedUpdate()
        {
            cast_sphere();

            if (player == null)
                return;
            var d = player.transform.position - transform.position;
            var dist = d.magnitude;

            if (dist > MaxPlayerDist)
                rigidbody.AddForce(d.normalized * MoveSpeed);
            else if (dist < MinPlayerDist)
                rigidbody.AddForce(-d.normalized * MoveSpeed);
        }

        void Update()
        {
            if (player == null)
            {
                Debug.Log("no player");
                return;
            }

            Vector3 hit_point = RotationPivot.position;
            Vector3 pos = player.transform.position + Vector3.up;
            RotationPivot.rotation = Quaternion.RotateTowards(RotationPivot.rotation, Quaternion.LookRotation(pos - hit_point), RotateSpeed * Time.deltaTime);
            if (next_shoot <= Time.time)
                shoot();
        }

        void shoot()
        {
            next_shoot = Time.time + ShootInterval;

            // The bullet appears 2 units ahead of the pivot, facing the same way the pivot faces.
            PoolManager.Pool("enemy-05-bullet", RotationPivot.position + (RotationPivot.forward * 2), RotationPivot.rotation);
        }

        void cast_sphere()
        {
            int nearest_hit = -1;
            Vector3 point = transform.position;

            float targetHeight = 0f;

            RaycastHit[] hits = Physics.RaycastAll(transform.position, Vector3.down, MovementSettings.Distance);
            // RaycastAll returns hits in no set order, so they are sorted nearest first before the
            // search.
            Array.Sort(hits, hitComparer);
            for (int i = 0; i < hits.Length; i++)
            {

                var hit = hits[i];

                if (!hit.collider.isTrigger)
                {
                    // Takes the nearest solid surface below the body whose slope is under 80
                    // degrees and that is not this object.
                    if (hit.point.y < transform.position.y && Vector3.Angle(hit.normal, Vector3.up) < 80f && hit.collider.gameObject != gameObject)
                    {
                        nearest_hit = i;
                        break;
                    }
                }
            }
            if (nearest_hit > -1)
            {
                var hit = hits[nearest_hit];

                // The spring force along the normal grows as the body sinks. With Distance 3, a
                // hit 2 units down and Power 10, it is 10 times a factor that swings between 1.5
                // and 2.5 with sin(4t), which makes the body bob.
                rigidbody.AddForce(hit.normal * (MovementSettings.Distance - hit.distance) * MovementSettings.Power * (((float)Math.Sin(Time.time * 4) / 2) + 2));

                targetHeight = hit.distance;
            }
        }


        public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount)
        {
            if (Health <= 0)
                return false;
            if (source_type == HitSourceType.PlayerShoot)
            {
                Health = Health - amount;
                // The hit marker is skipped on the killing shot.
                if (Health > 0)
                    hit_marker.Hit();
            }
            else
            {
                // Non-player sources deal a tenth of the amount: 20 becomes 2.
                Health = Health - amount / 10f;
            }
            if (Health <= 0)
            {
                if (Health < 0)
                    Health = 0;

                PoolManager.Pool("enemy-05-explosion", transform.position, Quaternion.identity);
                OnDead();
                return true;
            }

            return false;
        }

        public class RayHitComparer : IComparer
        {
            /// <summary>
            /// Orders RaycastHit values by distance for the non-generic Array.Sort overload; an
            /// object that is not a RaycastHit throws on the cast.
            /// </summary>
            public int Compare(object x, object y)
            {
                return ((RaycastHit)x).distance.CompareTo(((RaycastHit)y).distance);
            }
        }
    }
}
