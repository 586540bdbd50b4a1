using UnityEngine;

namespace Oblerio {
	// Класс трубы ракетной установки
	public class MissileStation01Pipe : MonoBehaviour, IHitHandler {
		// Объект родительской установки
		private MissileStation01 station;
		// Компонент визуализации попадания
		private EnemyHitMarker hit_marker;
		// Начальная позиция трубы
		private Vector3 shoot_start;
		// Конечная позиция трубы
		private Vector3 shoot_end;
		// префаб взрыва при разрушении трубы
		public GameObject ExplosionPrefab;
		// Здоровье трубы
		public int Health = 5;

		// Метод первого подключения компонентов, вызывается в самом начале
		private void Awake() {
			// Назначаем родительский объект
			station = GetComponentInParent<MissileStation01>();
			// Находим компонент EnemyHitMarker
			hit_marker = GetComponent<EnemyHitMarker>();

			// Рассчитываем нчачальную и конечную позиции трубы
			shoot_start = transform.localPosition;
			// Depends on the station having been found in Awake; the pipe must be a child of
			// MissileStation01.
			shoot_end = transform.localPosition + Vector3.down * station.ShootAmplitude; // Опускает вниз
		}


		// Метод перехода в начальную позицию
		public void MoveToStart() {
			// Puts the pipe back at its local position from Awake.
			transform.localPosition = shoot_start;
		}

		// Метод линейной интерполяции между начальной и конечной позициями
		public void Lerp(float factor) {
			// factor 0 gives the rest position and 1 the lowest launch position.
			transform.localPosition = Vector3.Lerp(shoot_start,shoot_end,factor);
		}

		// Метод нанесения урона
		public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount) {
			// Проверяем включён ли объект
			if(!enabled) {
				// A destroyed pipe ignores hits until Restore.
				return false;
			}

			// Если вызывающий объект игрок то 
			if(source_type == HitSourceType.PlayerShoot) {
				// Вызываем оповещение попадания
				hit_marker.Hit(); 

				// Наносим урон по "трубе"
				Health -= amount;

				// Если здоровье меньше или равно 0 то
				if(Health<=0) {
					// Вызываем взрыв
					// PoolManager.Pool - метод вызова объекта из пула
					// Explosion-01     - префаб в PoolManager
					// Выводим аффект в точке трубы - transform.position
					// Стандартный поворот - Quaternion.identity
					PoolManager.Pool("Explosion-01", transform.position, Quaternion.identity);

					// Отключаем компонент
					enabled = false;

					// Уменьшаем кол-во труб
					station.PipeDestroied();

					// Отключаем объект
					gameObject.SetActive(false);
					// The pipe reports to the station before it deactivates; each pipe counts once
					// because enabled is cleared first.
					return true;
				}
			}
			// Hits that are not player shots do nothing to the pipe.
			return false;
		}

		// Метод перезарядки
		public void Restore() {
			// Включаем объект
			gameObject.SetActive(true);
			// Включаем компонент
			enabled = true;
			// Восстанавливаем количество здоровья
			Health = station.PipeBaseHealth;
		}
	}
}
