/*
 * Creates the StoreManager for the platform. On mobile builds other than Gear VR, it instantiates
 * the inherited Prefab at the origin and returns that object's StoreManager. On every other
 * platform it returns null.
 */
using UnityEngine;

namespace Oblerio
{
    public class StoreManagerSpawner : StaticPrefabSpawner<StoreManager>
    {
        public GameObject OculusStorePrefab;

        protected override StoreManager Spawn()
        {
            if (Application.isMobilePlatform)
            {
                GameObject prefab_to_spawn = null;
                if (PlatformInfo.IsGearVR)
                {
                    prefab_to_spawn = null;
                }
                else
                {
                    prefab_to_spawn = Prefab;
                }

                if (prefab_to_spawn != null)
                {
                    // GetComponent returns null if the prefab carries no StoreManager.
                    GameObject store_go = Instantiate(prefab_to_spawn, Vector3.zero, Quaternion.identity);
                    return store_go.GetComponent<StoreManager>();
                }
            }

            return null;
        }
    }
}
