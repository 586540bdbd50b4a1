/*
 * Moves the player body to a randomly chosen object tagged SpawnPoint when the body first spawns
 * and whenever Respawn is called. The spawn points are gathered once, in Awake.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Oblerio
{
    public class PlayerSpawnManager : MonoBehaviour
    {
        GameObject[] points;

        protected virtual void Awake()
        {
            points = GameObject.FindGameObjectsWithTag("SpawnPoint");
            var spawner = Object.FindObjectOfType<PlayerBodySpawn>();
            spawner.OnSpawn(OnPlayerBodySpawn);
        }

        void OnPlayerBodySpawn(Player player)
        {
            Respawn(player.transform);
        }

        public virtual void Respawn(Transform player)
        {
            var point = GetSpawnPoint();
            // With no spawn points, an error is logged and the player stays where it is.
            if (point == null)
            {
                Debug.LogError("[PlayerSpawnPosition] no Spawn Point");
                return;
            }
            
            player.position = point.position;
            player.rotation = point.rotation;
        }

        protected virtual Transform GetSpawnPoint()
        {
            if (points.Length == 0) return null;

            // Integer Random.Range excludes its upper bound, so the index runs from 0 to Length-1.
            var index = UnityEngine.Random.Range(0, points.Length);
            var go = points[index];
            return go.transform;
        }
    }
}
