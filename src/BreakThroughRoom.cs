/*
 * Room whose points come from killing enemies. The total is the number of spawners, and each kill
 * drops a pooled point pickup at the enemy's drop position. Collecting that pickup goes to
 * OnPointPickup in CollectRoomBase, which counts it and completes the room when every spawner's
 * point is taken.
 */
using System.Collections;
using UnityEngine;

namespace Oblerio
{
    public class BreakThroughRoom : CollectRoomBase
    {
        public Section RoomSection;
        public BreakThroughEnemySpawner[] Enemies;

        private BreakThroughGameSession session;

        private IEnumerator Start()
        {
            PointCountCollected = 0;
            PointCountTotal = Enemies.Length;

            session = FindObjectOfType<BreakThroughGameSession>();

            foreach (var spawn in Enemies)
            {
                spawn.OnEnemyDestroyed += Spawn_OnEnemyDestroyed;
            }

            yield return null;
        }

        private void Spawn_OnEnemyDestroyed(BreakThroughEnemySpawner spawner, Enemy enemy)
        {
            var point = (PointPickup)PoolManager.Pool(session.PointPickupPrefabName, enemy.transform.position + enemy.DropPos, Quaternion.identity);
            point.OnPickuped += OnPointPickup;
        }
    }
}
