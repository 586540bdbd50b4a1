/*
 * Core of a dominate room that takes player shots and keeps sending waves of the room's enemies
 * while the room is not captured. Activation spawns every spawner whose enemy is not killed and
 * counts those enemies. Each spawner reports its kill through EnemyDestroyed, and when the count
 * reaches zero a new wave of all spawners starts with the shield down until a timeout restores it.
 * When Health runs out the core hides itself and raises OnDestroyed, which the room treats as
 * capture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Oblerio
{
    public class DominateCore : SectionMember, IHitHandler
    {
        private DominateRoom Room;
        private EnemyHitMarker marker;
        /// <summary>
        /// Enemies still alive from the current spawn; reset on activation and set to the number of
        /// spawners for each wave.
        /// </summary>
        private int enemy_to_kill;

        public GameObject CoreEnergyShield;

        [HideInInspector] public float Health;


        public event System.Action<DominateCore> OnDestroyed;

        void Awake()
        {
            Room = GetComponentInParent<DominateRoom>();
            marker = GetComponent<EnemyHitMarker>();
            // Room is found before this call because Restore reads its settings and spawners.
            Restore();
        }

        protected override void OnActive()
        {
            // The base activation runs only for an uncaptured room; the shield and the enemy
            // spawning below run either way.
            if (!Room.IsCaptured)
                base.OnActive();

            RestoreShield();

            enemy_to_kill = 0;
            foreach (var spawner in Room.EnemySpawners)
            {
                if (!spawner.IsKilled)
                {
                    enemy_to_kill++;

                    spawner.Spawn();
                }

            }
        }

        protected override void OnDeactive()
        {
            base.OnDeactive();
            foreach (var enemySpawner in Room.EnemySpawners)
                enemySpawner.Release();
        }

        /// <summary>
        /// Waits a second, drops the shield, spawns every spawner one per frame with a ray from the
        /// core to each enemy, then schedules RestoreShield after ShieldRestoreTimeout.
        /// </summary>
        protected virtual IEnumerator SpawnWave()
        {
            yield return new WaitForSeconds(1);

            enemy_to_kill = Room.EnemySpawners.Length;

            CoreEnergyShield.SetActive(false);

            foreach (var spawner in Room.EnemySpawners)
            {
                spawner.Spawn();

                var ray = (EnemySpawnRay)PoolManager.Pool("EnemySpawnRay");

                ray.Track(transform.position, spawner.SpawnedEnemy);

                yield return null;
            }

            Invoke("RestoreShield", Room.CoreSettings.ShieldRestoreTimeout);
        }

        protected virtual void RestoreShield()
        {
            CoreEnergyShield.SetActive(true);
        }

        public virtual void EnemyDestroyed()
        {
            enemy_to_kill--;

            // e.g. with three spawned enemies, the third kill takes the count from 1 to 0 and
            // starts a wave; a captured room gets no new wave.
            if (enemy_to_kill == 0 && !Room.IsCaptured)
                StartCoroutine(SpawnWave());
        }

        public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount)
        {
            if (source_type != HitSourceType.PlayerShoot)
                return false;

            // Hits stop counting once Health is below zero.
            if (Health < 0)
                return false;

            Health -= amount;

            marker.Hit();

            // Only the hit that brings Health to zero or below destroys the core and returns true;
            // e.g. Health 10 and two hits of 6 leave 4, then -2.
            if (Health > 0)
                return false;

            gameObject.SetActive(false);

            PoolManager.Pool("CoreExplode", transform.position, Quaternion.identity);

            if (OnDestroyed != null)
                OnDestroyed(this);

            GameTime.SlowMo(0.2f, 0.1f, 1, 1);

            return true;
        }

        public void Restore()
        {
            // Resets Health from the settings and clears every spawner's kill flag, so the next
            // activation spawns them all.
            Health = Room.CoreSettings.Health;

            foreach (var enemySpawner in Room.EnemySpawners)
                enemySpawner.IsKilled = false;
        }
    }
}
