/*
 * Persistent singleton that keeps one pool per Resources path, each a list of PoolItems
 * instantiated from the loaded prefab. Pool(name) returns the first inactive item or instantiates
 * a new one under the manager. The other overloads also position and activate it, one with a timed
 * release. Every pooled item is released when Game.OnChangeScene fires. The manager must wake
 * before any Pool call, or GetPool logs an error and returns null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Oblerio
{
	public class PoolManager : MonoBehaviour
	{
		//-------- static ----------//

		static PoolManager Instance;

		public class ObjectPool
		{
			public List<PoolItem> instances;
			public GameObject prefab;

			public ObjectPool(GameObject prefab)
			{
				this.instances = new List<PoolItem>();
				this.prefab = prefab;
			}
		}

		//-------- class ----------//

		Dictionary<string, ObjectPool> Pools;

		void Awake()
		{
			// A second manager destroys itself before it creates a dictionary or subscribes, so
			// only one instance handles scene changes.
			if (PoolManager.Instance != null)
			{
				Destroy(this.gameObject);
				return;
			}

			PoolManager.Instance = this;
			DontDestroyOnLoad(this.gameObject);

			Pools = new Dictionary<string, ObjectPool>();

			// On a scene change every item in every pool is released, so nothing active carries
			// over into the next scene.
			Game.OnChangeScene += OnChangeScene;
		}

		void OnChangeScene()
		{
			foreach (var pool in Pools)
			{
				foreach (var item in pool.Value.instances)
					item.Release();
			}
		}

		//-------- static ----------//

		public static PoolItem Pool(string name)
		{
			// Returns a free item without activating it; callers decide its position and
			// activation.
			var pool = PoolManager.GetPool(name);

			if (pool != null)
				return PoolManager.GetPoolItem(pool);

			return null;
		}

		static PoolManager.ObjectPool GetPool(string name)
		{
			if (PoolManager.Instance == null)
			{
				Debug.LogError("ObjectPoolingManager.Instance == null");
				return null;
			}

			if (Instance.Pools.ContainsKey(name))
				return Instance.Pools[name];

			// The prefab is loaded once per name; later calls find the pool in the dictionary.
			var prefab = (GameObject)Resources.Load(name);

			if (prefab == null)
			{
				Debug.LogError("ObjectPoolingManager.Pools not ContainsKey: " + name);
				return null;
			}

			var p = new ObjectPool(prefab);
			Instance.Pools.Add(name, p);

			return p;
		}

		static PoolItem GetPoolItem(PoolManager.ObjectPool pool)
		{
			PoolItem item;

			// Linear scan that reuses the first inactive item. Pool(name) does not activate that
			// item, so two calls in a row with no Activate between them return the same object.
			for (int i = 0; i < pool.instances.Count; i++)
			{
				item = pool.instances[i];

				if (!item.IsActive)
					return item;
			}

			var inst = Instantiate<GameObject>(pool.prefab);
			// Parenting under the persistent manager keeps pooled objects across scene loads.
			// worldPositionStays keeps the prefab's own world transform until Activate sets a new
			// one.
			inst.transform.SetParent(PoolManager.Instance.transform, true);
			inst.name = pool.prefab.name;

			item = inst.GetComponent<PoolItem>();

			if (item == null)
			{
				Debug.LogError("ObjectPoolingManager: prefab is not ObjectPoolItem: " + pool.prefab.name);
				return null;
			}

			// Only instances that carry a PoolItem are added to the pool.
			pool.instances.Add(item);

			return item;
		}

		public static PoolItem Pool(string name, Vector3 pos, Quaternion rot)
		{
			// Pool returns null for an unknown name or a prefab without PoolItem; that null is
			// returned as it is.
			var item = PoolManager.Pool(name);
			if (item == null)
				return null;
			item.Activate(pos, rot);

			return item;
		}

		public static PoolItem Pool(string name, Vector3 pos, Quaternion rot, float autorelease)
		{
			var item = PoolManager.Pool(name);
			if (item == null)
				return null;
			item.Activate(pos, rot);
			// If the item's own Activate has already scheduled a release, both timers run. The
			// earlier one wins, because Release cancels every pending Release call.
			item.AutoRelease(autorelease);

			return item;
		}
	}
}
