using UnityEngine;

namespace Oblerio {
	// Класс щита отображающий пробития трассеров
	public class Enemy08Shield : MonoBehaviour, IHitHandler {
		// Список названий звуков которые воспроизводятся при пробитии щита
		public string[] ShieldHits;

		// Метод пробития щита
		public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount) {
			// вызываем случайный звук
			SoundManager.PlayRandom(point, ShieldHits);
			// щит не наносит никакого урона, поэтому возвращаем false
			return false;
		}
	}
}
