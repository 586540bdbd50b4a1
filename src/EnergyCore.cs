using System;
using UnityEngine;

namespace Oblerio {
	/// <summary>
	/// Destructible core: it raises Destroyed once and removes itself.
	/// </summary>
	public class EnergyCore : MonoBehaviour, IHitHandler {
		/// <summary>
		/// Pool name of the effect shown where the core was destroyed.
		/// </summary>
		public string DestroyPrefabName;
 
		// Событие уничтожения
		public event Action<EnergyCore> Destroyed;
 
		public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount) {
			// Реагируем только на выстрелы игрока
			if(source_type!=HitSourceType.PlayerShoot) {
				// Only player shots count; all other hits return false.
				return false;
			}
 
			// Если энергоядро уже уничтожено
			if(!enabled) {
				// After the first kill enabled is false, so a later hit in the same frame before
				// Destroy takes effect raises no second event.
				return false;
			}
 
			// Отключаем энергоядро
			enabled = false;
			
			// Выводим эфект уничтожения
			PoolManager.Pool(DestroyPrefabName,transform.position,transform.rotation);
			
			// Оповещаем подписчиков об уничтожении
			Destroyed?.Invoke(this);
			
			// Удаляем объект энергоядра
			Destroy(gameObject);
			
			// Subscribers have already been told; the GameObject is destroyed at the end of the
			// frame.
			return true;
		}
	}
}
