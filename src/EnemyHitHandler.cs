using UnityEngine;

namespace Oblerio {
	/// <summary>
	/// Forwards hits to the nearest IHitHandler above the parent. The search starts at the parent
	/// so it does not find itself.
	/// </summary>
	public class EnemyHitHandler : MonoBehaviour, IHitHandler {
		// Ссылка на родительский объект с компонентом IHitHandler
		private IHitHandler enemy;

		// Вызывается при загрузке объекта
		private void Awake() {
			// Получаем компонент IHitHandler в родительских объектах
			enemy = transform.parent.GetComponentInParent<IHitHandler>();
		}

		// Метод попадания из трассера
		public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount) {
			// Запускаем метод ApplyHit из компонента находящегося в родительских объектах
			return enemy.ApplyHit(source_id, source_type, source, direction, point, amount);
		}
	}
}
