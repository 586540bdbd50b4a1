/*
 * Drives a turret enemy that keeps within a distance band from the player, strafes inside that
 * band and fires bursts of lasers. FixedUpdate moves the rigidbody and sets player_in_scope when
 * the pivot points within 20 degrees of the player. When the player is in scope and no burst is
 * running, Update turns the pivot and starts the shoot coroutine. The coroutine's handle in
 * shoot_coroutine blocks a second burst until the reload ends. ApplyHit is reached directly or
 * through Enemy03HitHandler. At zero health it turns off every collider and spawns explosions
 * before calling OnDead. Activate clears the handle and turns the colliders back on.
 */
using System.Collections;
using UnityEngine;

namespace Oblerio
{
    public class Enemy03 : Enemy
    {
        public Transform RotationPivot;
        public float RotateSpeed = 50f;
        public float MaxPlayerDist = 10f;
        public float MinPlayerDist = 5f;
        public float MoveSpeed = 5f;
        public float ShootInterval = 2f;
        public int AmmoClipCapacity = 5;
        public float ReloadTimeout = 3f;

        public string[] ExplosionPrefabNames;

        public AudioSource ShootAudioSource;
        public LineRenderer[] Lazers;
        public string HitPrefabName;

        Rigidbody rb;
        EnemyHitMarker hit_marker;        
        Coroutine shoot_coroutine;
        bool player_in_scope = false;
        float lazer_timeout = 0;
        int lazer_index = 0;
        float reload_timeout = 0;
        bool move_right = true;
        int ammo_clip_current = 5;

        void Start()
        {
            rb = GetComponent<Rigidbody>();
            hit_marker = GetComponent<EnemyHitMarker>();
        }

        public override void Activate()
        {
            base.Activate();
            shoot_coroutine = null;
            foreach (var c in GetComponentsInChildren<Collider>())
                c.enabled = true;
        }

        void FixedUpdate()
        {
            if (player == null)
                return;
            var d = player.transform.position - transform.position;
            var dist = d.magnitude;

            // Written each physics step and read by Update to decide when to start a burst.
            player_in_scope = Vector3.Angle(RotationPivot.forward, d) < 20f;

            // With MinPlayerDist 5 and MaxPlayerDist 10 the enemy approaches at 12 units, backs
            // off at 3, and strafes anywhere between.
            if (dist > MaxPlayerDist)
                rb.AddForce(d.normalized * MoveSpeed);
            else if (dist < MinPlayerDist)
                rb.AddForce(-d.normalized * MoveSpeed);
            else 
            {
                if (move_right)
                {
                    // Strafe direction flips when something is within 2 units on that side.
                    if (Physics.Raycast(RotationPivot.position, RotationPivot.right, out _, 2f))
                        move_right = false;
                    else
                        rb.AddForce(RotationPivot.right * MoveSpeed);
                }
                else
                {
                    if (Physics.Raycast(RotationPivot.position, -RotationPivot.right, out _, 2f))
                        move_right = true;
                    else
                        rb.AddForce(-RotationPivot.right * MoveSpeed);
                }
            }
        }

        void Update()
        {
            if (player == null)
                return;

            Vector3 hit_point = RotationPivot.position;
            Vector3 pos = player.transform.position + Vector3.up;
            // Turns the pivot toward a point 1 unit above the player's origin, by at most
            // RotateSpeed degrees per second.
            RotationPivot.rotation = Quaternion.RotateTowards(RotationPivot.rotation, Quaternion.LookRotation(pos - hit_point), RotateSpeed * Time.deltaTime);

            if (player_in_scope && shoot_coroutine==null)
            {
                shoot_coroutine = StartCoroutine(shoot());
            }
        }

        IEnumerator shoot()
        {
            var shoot_wait = new WaitForSeconds(ShootInterval);
            var reload_wait = new WaitForSeconds(ReloadTimeout);

            lazer_index = 0;
            // Each burst is five shots, each followed by ShootInterval, and then ReloadTimeout
            // before the next burst may start.
            for (int n = 0; n < 5; n++)
            {

                ShootAudioSource.Play();
                // Pre-increments and wraps to 0 at Lazers.Length, so after the reset to 0 above,
                // three lazers fire in the order 1, 2, 0, 1, 2.
                var lazer = Lazers[lazer_index = (++lazer_index)==Lazers.Length ? lazer_index = 0 : lazer_index];
                var shoot_direction = lazer.transform.forward * 100f;
                RaycastHit hit;
                // The ray has no distance limit; the 100 units only set where the beam ends on a
                // miss.
                bool is_hit = Physics.Raycast(lazer.transform.position, shoot_direction, out hit);
             
                lazer.enabled = true;
                lazer.SetPosition(0, lazer.transform.position);
                lazer.SetPosition(1, is_hit ? hit.point : lazer.transform.position + shoot_direction);
                if (is_hit)
                {
                    var hit_handler = hit.collider.GetComponent<IHitHandler>();
                    if (hit_handler != null)
                    {
                        // Deals 1 as EnemyShoot to the first IHitHandler on the struck collider
                        // only.
                        hit_handler.ApplyHit(this.GetInstanceID(),HitSourceType.EnemyShoot, lazer.transform.position, shoot_direction,hit.point, 1);
                    }
                    PoolManager.Pool(HitPrefabName, hit.point, Quaternion.LookRotation(hit.normal));
                }
                
                
                float timeout = 0.1f;
                var start_point = lazer.transform.position;
                shoot_direction = shoot_direction.normalized;
                // For about 0.1 seconds the beam's tail slides forward at 15 units per second,
                // roughly 1.5 units, before the beam switches off.
                while (timeout > 0)
                {
                    timeout -= Time.deltaTime;
                    start_point += shoot_direction * Time.deltaTime * 15;
                    lazer.SetPosition(0, start_point);
                    yield return null;
                }
                lazer.enabled = false;
                yield return shoot_wait;

            }
            yield return reload_wait;
            // Cleared only here, which lets Update start the next burst.
            shoot_coroutine = null;
        }

        public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount)
        {
            if (Health <= 0)
                return false;
            if (source_type == HitSourceType.PlayerShoot)
            {
                Health = Health - amount;
                hit_marker.Hit();
            }
            else
            {
                // Non-player sources deal a third of the amount: 9 becomes 3.
                Health = Health - amount / 3f;
            }
            if (Health <= 0)
            {
                if (Health < 0)
                    Health = 0;


                // Its own and its children's colliders go off so no further hits reach this enemy or
                // Enemy03HitHandler.
                foreach (var c in GetComponentsInChildren<Collider>())
                    c.enabled = false;

                foreach (var prefab_name in ExplosionPrefabNames)
                {
                    // Each named explosion is pooled at the body's position plus DropPos.
                    PoolManager.Pool(prefab_name, transform.position + DropPos, Quaternion.identity, 1.2f);
                }
                OnDead();
                return true;
            }

            return false;
        }
    }
}
