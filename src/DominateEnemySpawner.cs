/*
 * Spawns a pooled enemy at its own position for the parent dominate room and reports the enemy's
 * destruction to the room's core, which counts kills toward the next wave. Release returns a
 * living enemy without reporting a kill.
 */
using UnityEngine;

namespace Oblerio
{

    public class DominateEnemySpawner : MonoBehaviour
    {
        public string EnemyPrefabName;

        [HideInInspector]
        public Enemy SpawnedEnemy;
        [HideInInspector] public bool IsKilled;

        private DominateRoom room;
        private void Awake()
        {
            room = GetComponentInParent<DominateRoom>();
        }

        public void Spawn()
        {
            // Spawning clears the kill flag, so every enemy of a new wave counts as alive.
            IsKilled = false;
            SpawnedEnemy = (Enemy)PoolManager.Pool(EnemyPrefabName, transform.position, transform.rotation);
            SpawnedEnemy.Destroyed += EnemyDestroyed;
        }
        private void EnemyDestroyed(Enemy enemy)
        {
            SpawnedEnemy.Destroyed -= EnemyDestroyed;
            SpawnedEnemy = null;
            IsKilled = true;

            room.Core.EnemyDestroyed();
        }

        public void Release()
        {
            if (SpawnedEnemy != null)
            {
                SpawnedEnemy.Destroyed -= EnemyDestroyed;
                SpawnedEnemy.Release();
                SpawnedEnemy = null;
            }
        }
    }
}
