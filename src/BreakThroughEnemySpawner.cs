/*
 * Spawns one pooled enemy while its section is active and remembers a kill, so a destroyed enemy
 * is not spawned again on later activations. Deactivating releases an enemy that is still alive; a
 * kill raises OnEnemyDestroyed with the spawner and the enemy.
 */
using UnityEngine;

namespace Oblerio
{
    public class BreakThroughEnemySpawner : SectionMember
    {
        public string EnemyPrefabName;

        [HideInInspector] public Enemy SpawnedEnemy;
        /// <summary>
        /// Set only when the spawned enemy is destroyed; while it is true, OnActive skips both the
        /// base activation and the spawn.
        /// </summary>
        [HideInInspector] public bool IsKilled;


        public event System.Action<BreakThroughEnemySpawner, Enemy> OnEnemyDestroyed;

        protected override void OnActive()
        {
            if (!IsKilled)
            {
                base.OnActive();
                Spawn();
            }
        }

        protected override void OnDeactive()
        {
            if (SpawnedEnemy != null)
            {
                SpawnedEnemy.Destroyed -= EnemyDestroyed;
                SpawnedEnemy.Release();
                SpawnedEnemy = null;
            }
            base.OnDeactive();
        }

        public void Spawn()
        {
            SpawnedEnemy = (Enemy)PoolManager.Pool(EnemyPrefabName, transform.position, transform.rotation);
            SpawnedEnemy.Destroyed += EnemyDestroyed;
        }
        private void EnemyDestroyed(Enemy enemy)
        {
            IsKilled = true;
            SpawnedEnemy.Destroyed -= EnemyDestroyed;
            SpawnedEnemy = null;
            if (OnEnemyDestroyed != null)
                OnEnemyDestroyed(this, enemy);
        }

    }
}
