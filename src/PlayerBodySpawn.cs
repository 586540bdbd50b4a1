/*
 * Spawns the local player body from Prefab at this object's pose and hands it to the callbacks
 * registered through OnSpawn. Spawn and OnLocalPlayerSpawn look up the spawner in the scene, and
 * with no spawner Spawn returns null and OnLocalPlayerSpawn does nothing.
 */
using System;
using UnityEngine;

namespace Oblerio
{
    public class PlayerBodySpawn : PrefabSpawner<LocalPlayer>
    {
        public GameObject Prefab;
        public Boolean AutoSpawn = true;
        
        private void Awake()
        {
            if (AutoSpawn)
            {
                Spawn();
            }
        }

        public static LocalPlayer Spawn()
        {
            var spawner = FindObjectOfType(typeof(PlayerBodySpawn)) as PlayerBodySpawn;
            if (spawner)
            {
                // A body that is already spawned is returned instead of making a second one.
                if (spawner.spawned_object == null)
                {
                    var object_ = Instantiate(spawner.Prefab, spawner.transform.position, spawner.transform.rotation);
                    spawner.Spawned(object_.GetComponent<LocalPlayer>());
                }
                return spawner.spawned_object;
            }
            return null;
        }

        public static void OnLocalPlayerSpawn(Action<LocalPlayer> callback)
        {
            var spawner = FindObjectOfType(typeof(PlayerBodySpawn)) as PlayerBodySpawn;
            if (spawner) spawner.OnSpawn(callback);
        }
    }
}
