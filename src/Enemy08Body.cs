using UnityEngine;

namespace Oblerio {
	// Тело врага
	// Дочерний объект Enemy08Body для взаимодействия с коллизиями, отображения попадания
	public class Enemy08Body : MonoBehaviour, IHitHandler {
		// Ссылка на объект Enemy08
		private Enemy08 enemy;
		// Ссылка на объект визуализации попадания
		private EnemyHitMarker hit_marker;

		// Метод Start вызывается перед обновлением первого кадра.
		private void Start() {
			// Получаем компонент Enemy08 с родительского объекта
			enemy = GetComponentInParent<Enemy08>();
			// Получаем компонент EnemyHitMarker на этом объекте
			hit_marker = GetComponent<EnemyHitMarker>();
		}

		// Метод попадания
		public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount) {
			/*
			 * Метод ApplyHit вызывается при попадании
			 * source_id - Идентификатор объекта нанёсшего урон
			 * source_type - Категория объекта нанёсшего урон
			 * source - Координата объекта нанёсшего урон
			 * direction - Вектор направления урона
			 * point - Координата точки попадания
			 * amount - Объём наносимого урона
			 */

			// На объекте enemy вызываем метод ApplyHit, если он возвращает False то...
			if(!enemy.ApplyHit(amount)) {
				// Вызываем метод hit_marker.Hit(), который выводит информацию об уроне
				hit_marker.Hit();
				// Возвращаем значение False (объект не уничтожен)
				return false;
			}

			// Объект уничтожен
			return true;
		}
	}
}
