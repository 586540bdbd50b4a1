/*
 * Finds an existing PoolManager in the scene or instantiates Prefab, keeping the prefab's name,
 * then passes the result to Spawned.
 */
using UnityEngine;

namespace Oblerio
{
	public class SpawnPoolManager : PrefabSpawner<PoolManager>
	{
		public GameObject Prefab;

		void Awake()
		{
			PoolManager target = GameObject.FindObjectOfType<PoolManager>();

			if (target == null)
			{
				// Instantiating at the origin with the prefab's name means later lookups by name
				// find the plain prefab name.
				GameObject inst = GameObject.Instantiate(Prefab, Vector3.zero, Quaternion.identity);
				inst.name = Prefab.name;
				target = inst.GetComponent<PoolManager>();
			}

			Spawned(target);
		}
	}
}
