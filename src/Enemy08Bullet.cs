using System.Collections;
using System.Collections.Generic;
using UnityEngine;
 
namespace Oblerio {
	// Класс трасера для противника
	public class Enemy08Bullet : PhysicsBullet {
		// Сила первого запуска пули
		public float LaunchSpeed;
		// Сила втоого запуска пули
		public float AttackSpeed;
		// Время задержки между первым и вторым выстрелом
		public float AttackDelay;
		// Объект текущего игрока
		private Player player;
		// Исходный drag компонента rigidbody
		private float rigidbody_drag;
		// Корутина атаки
		private Coroutine attack_coroutine;
 
		// Вызываем при активации трасера из пула
		public override void Activate() {
			// Вызываем родительский метод Activate();
			base.Activate();

			// Подписываемся на появление локального игрока
			PlayerBodySpawn.OnLocalPlayerSpawn(OnPlayerSpawned);

			// Запускаем корутину первого выстрела
			attack_coroutine = StartCoroutine(Attack());
		}

		// Вызываем один раз при первой активации из пула - Pool
		protected override void ActivateFirstTime() {
			// Вызываем родительский метод ActivateFirstTime();
			base.ActivateFirstTime();

			// Получаем компонент драга трассера
			rigidbody_drag = rigidbody.drag;
		}

		// При деактивации пули
		public override void Release() {
			// Вызываем родительский метод Release();
			base.Release();
			// Останавливаем корутину первого выстрела
			StopCoroutine(attack_coroutine);
			// Сбрасываем корутину атаки
			attack_coroutine = null;
		}
 
		// Получаем объект игрока
		private void OnPlayerSpawned(Player player) {
			// Subscribed on every Activate, so a bullet drawn from the pool many times may
			// register this callback many times.
			this.player = player;
		}

		// Корутину ИИ атаки
		private IEnumerator Attack() {
			// Выключаем след трассера на время первого запуска
			if(trail!=null) {
				// A trail time of zero hides the trail while the tracer drifts out of the
				// launcher; trail_time restores it later.
				trail.time = 0;
			}
			
			// Сбрасываем силы трассера перед запуском
			rigidbody.drag = rigidbody_drag;
			// A pooled tracer keeps its old velocity and drag, so both are reset before the launch
			// push.
			rigidbody.velocity = Vector3.zero;

			// Запускаем трассер вперед
			rigidbody.AddForce(transform.forward*LaunchSpeed);
			
			// Ожидаем задержку перед атакой
			yield return new WaitForSeconds(AttackDelay);

			// Ждём получения игрока, если метод OnPlayerSpawned() ещё не распознал object игрока
			while(player==null) {
				// Checks once a second until a player exists; only after that does the tracer turn
				// and attack.
				yield return new WaitForSeconds(1);
				// Выводим в консоль состояние игрока
				Debug.Log("player is null: "+(player==null));
			}

			// Полуаем текущую позицию бота и игргака
			Vector3 enemy_pos = transform.position;
			// Aims one unit above the player's pivot.
			Vector3 player_pos = player.transform.position+Vector3.up;

			// Снова включаем след и разворачиваемся в сторону игрока
			if(trail!=null) {
				// The base class may not have a trail, hence the null check both times.
				trail.time = trail_time;
			}
			transform.rotation = Quaternion.LookRotation(player_pos-enemy_pos);
			
			// Сбрасываем векторное свойство трассера\пули
			rigidbody.velocity = Vector3.zero;
			// Zero drag for the attack leg keeps the tracer at full speed after the single push
			// toward the player.
			rigidbody.drag = 0;

			// Осуществляем запуск, движения вектора
			rigidbody.AddForce(transform.forward*AttackSpeed);

			// Создаём из пула эффект Enemy08BulletAttack
			PoolManager.Pool("Enemy08BulletAttack", transform.position, Quaternion.identity);
		}

		// Переопределяем FixedUpdate() пустым методом
		protected override void FixedUpdate() {
		}
	}
}
