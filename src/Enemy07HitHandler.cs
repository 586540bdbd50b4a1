using UnityEngine;

namespace Oblerio {
	/// <summary>
	/// Sits on a child collider and forwards hits to the Enemy07 on a parent. enemy is set in
	/// Start, so a hit that arrives before Start has run would find it null.
	/// </summary>
	public class Enemy07HitHandler : MonoBehaviour, IHitHandler {
		// Ссылка на компонент Enemy07, находится в родительском объекте
		private Enemy07 enemy;

		// Метод Start вызывается перед обновлением первого кадра.
		private void Start() {
			// Заполняем поле enemy путем поиска компонента Enemy07, на родительском объекте
			enemy = GetComponentInParent<Enemy07>();
		}

		// Метод нанесения урона по объекту, вызывается у пули при попадании
		public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount) {
			/*
				ApplyHit (
					source_id, 		- Id Источника урона
					source_type,	- Тип Источника урона
					source, 		- Координата ИСТОЧНИКА урона
					direction,		- Вектор ПОВОРОТА нанесённого урона
					point, 			- Координата точки ПОПАДАНИЯ
					amount			- Объём нанесённого урона
				)
			*/

			// Вызываем метод ApplyHit() в Enemy07.cs
			return enemy.ApplyHit(source_id, source_type, source, direction, point, amount);
		}
	}
}
