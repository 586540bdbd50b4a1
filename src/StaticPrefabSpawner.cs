using UnityEngine;

namespace Oblerio
{
	/// <summary>
	/// Keeps one T in the game: Awake reuses the T that exists, else spawns it from Prefab and keeps
	/// it across scene loads.
	/// </summary>
	public class StaticPrefabSpawner<T> : MonoBehaviour where T : Component
	{
		public GameObject Prefab;

		void Awake()
		{
			if (FindObjectOfType<T>() != null)
				return;
			var spawned = Spawn();
			if (spawned != null)
				DontDestroyOnLoad(spawned.gameObject);
		}

		/// <summary>
		/// Instantiates Prefab and returns its T; a subclass may spawn nothing and return null.
		/// </summary>
		protected virtual T Spawn()
		{
			var inst = Instantiate(Prefab, Vector3.zero, Quaternion.identity);
			inst.name = Prefab.name;
			return inst.GetComponent<T>();
		}
	}
}
