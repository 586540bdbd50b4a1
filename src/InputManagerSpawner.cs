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
#else
			// One build serves every platform here, so the Android player is told at run time.
			prefab = Application.platform == RuntimePlatform.Android ? MobilePrefab : StandalonePrefab;
#endif

            var inst = Instantiate(prefab, Vector3.zero, Quaternion.identity);
            inst.name = prefab.name;
            return inst.GetComponent<PlayerInput>();
        }
    }
}
