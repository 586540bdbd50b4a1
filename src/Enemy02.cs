/*
 * Runs a spinning enemy with shields and four lasers that can only be damaged while open.
 * FixedUpdate pushes it toward the player, opens it within ActivationDistance and closes it beyond
 * that distance. It also raycasts each laser to record its length and to strike a Player-tagged
 * target. Update spins the body and, while open, draws each laser to its stored length. ApplyHit
 * ignores damage while closed and calls OnDead at zero health. OnDead flags the object as reused
 * and blows the shields off, so the next Activate closes it and restores them.
 */
using UnityEngine;

namespace Oblerio
{
    public class Enemy02 : Enemy, IHitHandler
    {
        public Enemy02Shield[] Shields;
        public LineRenderer[] Lasers;


        [Space]
        public float OpenInterval = 1f;
        public float OpenScale = 1f;
        public float RotationSpeed = 1f,
                     ActivationDistance = 1f,
                     LaserDistance = 1f,
                     MoveSpeed = 1f;
        
        [Space]
        public string HitPrefabName;
        public AudioClip[] ShieldHits;
        public AudioClip[] DamageHits;

        [Space]
        public Transform ExplosionPos;
        public string ExplosionPrefabName;

        /// <summary>
        /// Open and Close both check this flag, so the shields move by OpenScale once per change of
        /// state and never twice.
        /// </summary>
        bool is_open = false;
        bool is_reused = false;

        AudioSource audio;
        EnemyHitMarker hit_marker;
        Collider collider;

        /// <summary>
        /// Beam length per laser, written in FixedUpdate and read in Update; both loops index four
        /// lasers, so Lasers needs at least four entries.
        /// </summary>
        float[] laser_lenght = new float[4];

        private void Start()
        {
            audio = GetComponent<AudioSource>();
            hit_marker = GetComponent<EnemyHitMarker>();
            collider = GetComponent<Collider>();
        }

        public override void Activate()
        {
            base.Activate();
            if (is_reused)
            {
                // Died open: close first, so the restored shields and the lasers match is_open.
                Close();
                collider.enabled = true;
                foreach (var shield in Shields)
                {
                    shield.Restore();
                }
            }
        }

        void Open()
        {
            if (is_open)
                return;
            is_open = true;

            foreach (var shield in Shields)
            {
                var pos = shield.transform.position;
                // Open slides each shield OpenScale units along its own -right; Close moves it
                // back the same distance along +right.
                pos += (-shield.transform.right) * OpenScale;
                shield.transform.position = pos;
            }
            foreach (var l in Lasers)
            {
                l.enabled = true;
            }
        }

        void Close()
        {
            if (is_open == false)
                return;
            is_open = false;

            foreach (var shield in Shields)
            {
                var pos = shield.transform.position;
                pos += (shield.transform.right) * OpenScale;
                shield.transform.position = pos;
            }
            foreach (var l in Lasers)
            {
                l.enabled = false;
            }
        }

        void Update()
        {
            // Spins about world up at RotationSpeed degrees per second, carrying the lasers around
            // with it.
            transform.Rotate(Vector3.up * RotationSpeed * Time.deltaTime);

            if (is_open)
            {
                for (int i = 0; i < 4; i++)
                {
                    var l = Lasers[i];
                    l.SetPosition(0, l.transform.position);
                    l.SetPosition(1, l.transform.position + l.transform.forward * laser_lenght[i]);
                }
            }
        }

        void FixedUpdate()
        {
            if (player == null)
                return;

            var distance = Vector3.Distance(player.transform.position, transform.position);
            // The state follows distance every physics step: with ActivationDistance 8 it is open
            // at 8 units and closed at 8.1.
            if (distance <= ActivationDistance)
            {
                Open();
            }
            else
            {
                Close();
            }


            var d = player.transform.position - transform.position;
            var rb = GetComponent<Rigidbody>();
            rb.AddForce(d.normalized * MoveSpeed);
            // Beyond 17 units, when speed exceeds 5 and the velocity points more than 20 degrees
            // away from the player, a braking force of 0.7 times the velocity opposes the motion.
            if (distance > 17f && Vector3.Angle(rb.velocity, d) > 20f)
            {
                if (rb.velocity.magnitude > 5) 
                    rb.AddForce(-rb.velocity * 0.7f);
            }

            for (int i = 0; i < 4; i++)
            {
                var l = Lasers[i];

                RaycastHit hit;
                // The rays run even while closed, so the lengths are already current when the
                // lasers come on.
                var hit_success = Physics.Raycast(l.transform.position, l.transform.forward, out hit, LaserDistance);
                if (!hit_success)
                    laser_lenght[i] = LaserDistance;
                else
                {
                    laser_lenght[i] = hit.distance;
                    // Only a laser that is on, while open, hurts the player.
                    if (is_open && hit.collider.CompareTag("Player"))
                    {
                        var hitHandler = hit.collider.GetComponent<IHitHandler>();
                        if (hitHandler != null)
                        {
                            // Deals 999 as EnvironmentLaser damage, passing the reverse of the
                            // surface normal as the direction.
                            hitHandler.ApplyHit(this.GetInstanceID(), HitSourceType.EnvironmentLaser, l.transform.position, -hit.normal, hit.point, 999);
                        }
                    }
                }

            }
        }

        public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount)
        {
            // While closed no hit counts; player shots only play a random shield sound.
            if (!is_open)
            {
                if (source_type == HitSourceType.PlayerShoot)
                    SoundManager.PlayRandom(audio, ShieldHits);
                return false;
            }

            PoolManager.Pool(HitPrefabName, point, Quaternion.identity);

            // A further hit after death, before the object is reused, does nothing.
            if (Health <= 0)
                return false;
            if (source_type == HitSourceType.PlayerShoot)
            {
                Health = Health - amount;
                hit_marker.Hit();
            }
            else
            {
                // Non-player sources deal one fifth of the amount: 10 becomes 2.
                Health = Health - amount / 5f;
            }
            // Health is clamped at 0, so a 3-health enemy hit for 10 ends at 0 and the call
            // returns true as a kill.
            if (Health <= 0)
            {
                if (Health < 0)
                    Health = 0;

                OnDead();


                return true;
            }
            else
                SoundManager.PlayRandom(audio, DamageHits);
            return false;
        }

        public override void OnDead()
        {
            // Marks the instance for the shield restore and close in its next Activate; the
            // collider stays off until then.
            is_reused = true;
            collider.enabled = false;
            PoolManager.Pool(ExplosionPrefabName, ExplosionPos.position, Quaternion.identity);
            foreach (var shield in Shields)
            {
                shield.Explode();
            }
            base.OnDead();
        }
    }
}
