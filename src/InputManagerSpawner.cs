using UnityEngine;

namespace Oblerio
{
    public class InputManagerSpawner : PrefabSpawner<PlayerInput>
    {
        public GameObject StandalonePrefab;
        public GameObject MobilePrefab;

        void Awake()
        {
            var target = GameObject.FindObjectOfType<PlayerInput>();
            if (target == null)
                target = Spawn();

            Spawned(target);
        }

        PlayerInput Spawn()
        {
            GameObject prefab = null;
#if UNITY_EDITOR
            prefab = StandalonePrefab;
#elif UNITY_ANDROID
			prefab = MobilePrefab;
#else
			prefab = StandalonePrefab;
#endif

            var inst = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
            inst.name = prefab.name;
            return inst.GetComponent<PlayerInput>();
        }
    }
}
