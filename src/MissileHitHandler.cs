using UnityEngine;

namespace Oblerio {
	// Класс для обработки попадания в ракету
	public class MissileHitHandler : MonoBehaviour, IHitHandler {
		// Метод получения урона
		public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount) {
			// Проверим включён ли компонент
			if(!enabled) {
				// Disabled after the first explosion, so a second hit in the same frame cannot
				// explode it twice.
				return false;
			}

			// Если вызывающий объект не игрок, то возвращаем false
			if(source_type != HitSourceType.PlayerShoot) {
				// Only player shots can detonate a missile; other hits return false.
				return false;
			}

			// Взрываем ракету
			GetComponentInParent<Missile>().Explode();
			// Отключим ракету
			enabled = false;
			// true means this hit detonated the missile.
			return true;
		}
	}
}
