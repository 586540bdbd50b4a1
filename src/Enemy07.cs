using UnityEngine;
 
namespace Oblerio {
	/// <summary>
	/// Turret that turns RotationPivot toward the player and fires a pooled bullet every
	/// ShootInterval seconds.
	/// </summary>
	public class Enemy07 : Enemy {
		// Объект с скриптом поворота за игроком
		public Transform RotationPivot;
		// Скорость поворота
		public float RotateSpeed = 50f;
		// Имя PoolPrefab Для пуль
		public string BulletPrefabName;
		// Интервал между выстрелами
		public float ShootInterval = 3f;
		// Ссылка на компонент отображающий урон
		private EnemyHitMarker hit_marker;
		// Таймер выстрелов
		private float next_shoot;

		// Метод Start вызывается перед обновлением первого кадра.
		private void Start() {
			// Рассчитываем время первого выстрела
			next_shoot = Time.time + ShootInterval;

			// Находим компонент выводящий урон
			hit_marker = GetComponent<EnemyHitMarker>();
		}

		// Метод просчета поворотов и клиентских расчётов
		private void Update() {
			// player comes from the Enemy base class; while it is null the turret neither turns
			// nor shoots.
			if(player==null) {
				return;
			}

			// Рассчитаем текущее положение и положение для поворота
			Vector3 current_pos = RotationPivot.position;
			// Aims one unit above the player's pivot.
			Vector3 look_at = player.transform.position+Vector3.up;

			// Обновим поворот в плавном режиме
			// RotateTowards - Изменить это с одного поворота на другой с ограниченной скоростью
			RotationPivot.rotation = Quaternion.RotateTowards(
				RotationPivot.rotation,						// Текущие поворот
				Quaternion.LookRotation(look_at-current_pos),// Поворот в целевое направление
				RotateSpeed*Time.deltaTime					// Скорость поворота = RotateSpeed*Time.deltaTime
			);

			// Если наступил таймер перезарядки
			if(next_shoot<=Time.time) {
				// Стреляем
				shoot();
			}
		}

		/// <summary>
		/// Resets the timer before pooling, so the next shot lands ShootInterval after this one
		/// even when frames stall. The bullet appears 1.5 units ahead of the pivot, likely so it
		/// does not start inside the turret's own colliders.
		/// </summary>
		private void shoot() {
			// Обнавляем таймер выстрела
			next_shoot = Time.time+ShootInterval;

			// Вызываем объект пули из пула - PoolManager . Pool( ИМЯ_ПРЕФАБА, ПОЗИЦИЯ_ВЫСТРЕЛА, РОТАЦИЯ_ВЫСТРЕЛА)
			// ИМЯ_ПРЕФАБА - BulletPrefabName
			// ПОЗИЦИЯ_ВЫСТРЕЛА - Выпускаем снаряд перед " башней " - RotationPivot.position + RotationPivot.forward*1.5f
			// РОТАЦИЯ_ВЫСТРЕЛА - Выпускаем снаряд под текущую ротацию " башни " - RotationPivot.rotation
			PoolItem bullet = PoolManager.Pool(BulletPrefabName, RotationPivot.position + RotationPivot.forward*1.5f, RotationPivot.rotation);
		}

		// Метод нанесения урона по объекту
		public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount) {
			// Only player shots flash the hit marker; hits of other types still take health.
			if(source_type == HitSourceType.PlayerShoot) {
				// Показываем оповещение о попадании
				hit_marker.Hit();
			}

			// Наносим урон по счетчику здоровья
			bool destroyed = ApplyDamage(amount);

			// Если метод ApplyDamage вернул значение true то есть здоровье объекта окончательно равно 0
			if(destroyed) {
				// PoolManager.Pool		- Создает или вызывает из пула объект с названием prefabName
				// Enemy07Destroy		- Имя префаба в PoolManager
				// RotationPivot.position,	- Выводим эффект взрыва в позиции башни
				// Quaternion.identity 		- Выводим эффект взрыва в стандартном повороте
				PoolManager.Pool("Enemy07Destroy", RotationPivot.position, Quaternion.identity);

				// Вызываем родительский метод OnDead
				OnDead();
			}
			// true means this hit destroyed the turret, after the explosion and OnDead have
			// already run.
			return destroyed;
		}
	}
}
