/*
 * Drives a chasing enemy that zaps the player with a brief electric arc. Update steers the
 * MovementMotor toward a point ahead of the player. While a ray shorter than 20 units reaches a
 * Player-tagged collider, Update counts down a recharge timer; when the timer runs out and the
 * motor faces the player, it starts MakeShoot. MakeShoot waits briefly and fires a ray at the aim
 * point captured earlier, applies the hit to every IHitHandler on the struck collider, and hands
 * the end point to DoElectricArc, which animates the arc for 0.2 seconds. Activate resets spawn
 * point, arc and lead for each reuse.
 */
using System.Collections;
using UnityEngine;

namespace Oblerio
{
    public class Enemy01 : Enemy, IHitHandler
    {
        public string HitPrefabName;
        public string LazerHitPrefabName;
        public string ExplosionPrefabName;
        public MovementMotor motor;
        public LineRenderer electricArc;
        public LineRenderer lazer;
        public AudioClip zapSound;

        public float damageAmount = 5f;
        public float aimTimeout = 0.5f;

        public Vector2 MovePredictionRange;
        /// <summary>
        /// Seconds of player velocity to lead by, drawn once per Activate between
        /// MovePredictionRange.x and MovePredictionRange.y.
        /// </summary>
        float MovePrediction;


        Transform character;
        Vector3 spawnPos;
        float startTime;
        bool threatRange = false;

        /// <summary>
        /// Counts down only while the player is in threat range; starts at 1 second and is reset to
        /// a random 1 to 2 seconds after each shot.
        /// </summary>
        float rechargeTimer = 1f;
        Vector3 direction;
        AudioSource audioSource;
        DamageInfo damageInfo;
        

        /// <summary>
        /// Random sideways offset for the arc's end, made in MakeShoot and turned into this enemy's
        /// frame by DoElectricArc.
        /// </summary>
        Vector3 zapNoise = Vector3.zero;

        EnemyHitMarker hit_marker;

        WaitForSeconds shoot_after_aim_wait;

        void Awake()
        {
            hit_marker = GetComponent<EnemyHitMarker>();
            character = motor.transform;

            damageInfo = new DamageInfo(motor.transform, 1f);

            audioSource = GetComponent<AudioSource>();

            // One cached wait reused by every MakeShoot, so each shot lands 0.15 seconds after its
            // aim point is taken.
            shoot_after_aim_wait = new WaitForSeconds(0.15f);
        }

        public override void Activate()
        {
            base.Activate();
            enabled = true;
            electricArc.enabled = false;
            spawnPos = character.position;
            // The motor holds the spawn point until the first Update with a player retargets it.
            motor.movementTarget = spawnPos;
            startTime = Time.time;

            threatRange = false;

            MovePrediction = Random.Range(MovePredictionRange.x, MovePredictionRange.y);
        }

        void Update()
        {
            if (player == null)
                return;

            // Leads the player: with velocity (4, 0, 0) and MovePrediction 0.5 the motor heads for
            // a point 2 units ahead of the player.
            motor.movementTarget = player.transform.position + player.Velocity * MovePrediction;
            direction = (player.transform.position + Vector3.up) - electricArc.transform.position;

            // Cleared every frame, so threat range holds only while this frame's ray reaches the
            // player.
            threatRange = false;
            RaycastHit hitInfo;

            if (direction.magnitude < 20f && Physics.Raycast(electricArc.transform.position, direction, out hitInfo))
            {
                if (hitInfo.collider.CompareTag("Player"))
                {
                    threatRange = true;
                }
            }

            if (threatRange)
            {
                rechargeTimer -= Time.deltaTime;

                // direction is not normalized, so the Dot test compares the player's offset along
                // the motor's forward with 0.8; a player behind the motor never passes.
                if (rechargeTimer < 0f && Vector3.Dot(character.forward, direction) > 0.8f)
                {
                    rechargeTimer = Random.Range(1f, 2f);
                    StartCoroutine(MakeShoot(player.transform.position + Vector3.up));
                }
            }
        }

        IEnumerator MakeShoot(Vector3 player_position)
        {
            yield return shoot_after_aim_wait;

            zapNoise = new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)) * 0.5f;
            Vector3 dir = (player_position - electricArc.transform.position).normalized * 100f;
            RaycastHit hit;

            if (Physics.Raycast(electricArc.transform.position, dir, out hit))
            {
                var hitHandlers = hit.collider.GetComponents<IHitHandler>();
                foreach (var hit_handler in hitHandlers)
                {
                    hit_handler.ApplyHit(this.GetInstanceID(), HitSourceType.EnemyShoot, transform.position, dir, hit.point, 1);
                }
                create_hit(hit.point, hit.normal);
                // MakeShoot ends only after the arc animation has finished.
                yield return DoElectricArc(hit.point);
            }
            else
            {
                yield return DoElectricArc(electricArc.transform.position + dir);
            }
        }

        IEnumerator DoElectricArc(Vector3 player_position)
        {
            // A shot that arrives while an arc is still drawn shows no arc of its own and plays no
            // sound.
            if (!electricArc.enabled)
            {
                audioSource.clip = zapSound;
                audioSource.Play();
                electricArc.enabled = true;
                // sharedMaterial is the material asset shared by every renderer that uses it, so
                // the color and offset changes reach all of them.
                electricArc.sharedMaterial.color = Color.white;

                zapNoise = transform.rotation * zapNoise;

                float stopTime = Time.time + 0.2f;
                while(Time.time<stopTime)
                {
                    electricArc.SetPosition(0, electricArc.transform.position);
                    electricArc.SetPosition(1, player_position + zapNoise);

                    Vector2 offset = electricArc.sharedMaterial.mainTextureOffset;
                    // A new random horizontal texture offset each frame makes the arc flicker.
                    offset.x = UnityEngine.Random.value;
                    electricArc.sharedMaterial.mainTextureOffset = offset;

                    yield return null; ;
                }

                electricArc.enabled = false; 
            }           
        }

        void create_hit(Vector3 point, Vector3 normal)
        {
            PoolManager.Pool(LazerHitPrefabName, point, Quaternion.LookRotation(normal));
        }

        public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount)
        {
            // Once the enemy is disabled, for example by the killing hit below, hits are ignored
            // and report no kill.
            if (!enabled)
                return false;


            if (source_type == HitSourceType.PlayerShoot)
                hit_marker.Hit();
            PoolManager.Pool(HitPrefabName, point, Quaternion.identity, 0.2f);

            // Only when ApplyDamage returns true does the enemy die here, and true is then
            // returned to the caller as the kill result.
            if (!ApplyDamage(amount))
                return false;
            enabled = false;
            PoolManager.Pool(ExplosionPrefabName, transform.position + DropPos, Quaternion.identity, 1f);
            GetComponent<Enemy>().OnDead();


            return true;
        }
    }
}
