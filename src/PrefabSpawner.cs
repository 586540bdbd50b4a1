using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Oblerio
{
	/// <summary>
	/// Hands the object a subclass spawned to every OnSpawn listener, whether it subscribed before
	/// or after the spawn.
	/// </summary>
	public class PrefabSpawner<T> : MonoBehaviour where T : Object
	{
		protected T spawned_object;

		Action<T> callbacks;

		protected void Spawned(T obj)
		{
			spawned_object = obj;

			var to_call = callbacks;
			callbacks = null;
			if (to_call != null)
				to_call(obj);
		}

		public void OnSpawn(Action<T> callback)
		{
			if (spawned_object != null)
				callback(spawned_object);
			else
				callbacks += callback;
		}
	}
}
