/*
 * Spawns explosion prefabs by name, at most one every Interval seconds. A request is instantiated
 * at once when nothing is queued and Interval has passed since the last spawn; any other request
 * is queued. A single coroutine drains the queue, spawning one item per Interval, and clears
 * itself when the queue is empty. Explode works through the static Instance set in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Oblerio
{
	public class ExplosionManager1 : MonoBehaviour
	{
		public static ExplosionManager1 Instance;
		public float Interval = 0.1f;

		public GameObject[] Prefabs;
		Dictionary<string, GameObject> prefab_index = new Dictionary<string, GameObject>();

		private float last_time;
		private Coroutine coroutine;
		private Queue<ExplodeQueueItem> quene = new Queue<ExplodeQueueItem>();

		void Awake()
		{
			Instance = this;

			foreach (var prefab in Prefabs)
			{
				// When two prefabs share a name, the first one in Prefabs is the one kept.
				if (!prefab_index.ContainsKey(prefab.name))
				{
					prefab_index.Add(prefab.name, prefab);
				}
			}
		}
		public static void Explode(string name, Vector3 pos, Quaternion rot)
		{
			var item = new ExplodeQueueItem(name, pos, rot);

			if (Instance.quene.Count == 0 && Instance.last_time < Time.time - Instance.Interval)
			{
				Instance.explode(item);
			}
			else
			{
				Instance.enqueue(item);
			}
		}

		void explode(ExplodeQueueItem item)
		{
			last_time = Time.time;
            // A name missing from the index makes the dictionary lookup throw
            // KeyNotFoundException.
            Object.Instantiate(prefab_index[item.name], item.pos, item.rot);
		}

		void enqueue(ExplodeQueueItem item)
		{
			Instance.quene.Enqueue(item);
			// The first delay is what is left of Interval since the last spawn. With Interval 0.1
			// and a spawn 0.03 s ago, it waits 0.07 s.
			if (coroutine == null) coroutine = StartCoroutine(wait(Interval - (Time.time - last_time)));
		}

		IEnumerator wait(float delay)
		{
			yield return new WaitForSeconds(delay);
			while (quene.Count > 0)
			{
				var item = quene.Dequeue();
				explode(item);
				yield return new WaitForSeconds(Interval);
			}
			// Clearing the handle lets the next enqueue start a fresh drain.
			coroutine = null;
		}

		public class ExplodeQueueItem
        {
			public string name;
			public Vector3 pos;
			public Quaternion rot;

			public ExplodeQueueItem(string name, Vector3 pos, Quaternion rot)
            {
				this.name = name;
				this.pos = pos;
				this.rot = rot;
            }
        }
	}
}
