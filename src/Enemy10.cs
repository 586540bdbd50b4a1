using System.Collections;
using System.Collections.Generic;
using UnityEngine;
 
namespace Oblerio {
	/// <summary>
	/// Rolling attacker: waits for its speed to drop, then pushes toward the player. Ramming the
	/// player deals a fixed 4 damage.
	/// </summary>
	public class Enemy10 : Enemy, IHitHandler {
		/// <summary>
		/// Force for a single AddForce push, applied in one physics step.
		/// </summary>
		public float AttackForce;

		// Частицы столкновений
		public Transform Trails;

		// Маркер попадания
		private EnemyHitMarker HitMarker;
		// Физика
		private Rigidbody rigidbody;
		// Звуковой источник
		private AudioSource audio;
		
		// Целевой питч для плавного перехода
		private float target_pitch;

		/// <summary>
		/// Components are cached in Awake so that Activate and Release can use them on every pool
		/// cycle.
		/// </summary>
		private void Awake() {
			// Получаем Rigidbody на текущем объекте
			rigidbody = GetComponent<Rigidbody>();
			// Получаем EnemyHitMarker на текущем объекте
			HitMarker = GetComponent<EnemyHitMarker>();
			// Получим AudioSource в дочерних объектах
			audio = GetComponentInChildren<AudioSource>();
		}

		/// <summary>
		/// audio.Play runs before Move starts; the pitch starts at the 0 set by Release and rises
		/// with speed.
		/// </summary>
		public override void Activate() {
			// Вызовем родительский метод Activate()
			base.Activate();
			// Начнём проигрывание звука
			audio.Play();

			// Запускаем корутину движения
			StartCoroutine(Move());
		}
		
		/// <summary>
		/// Pitch is reset so the next activation does not start at the old loudness and pitch.
		/// </summary>
		public override void Release() {
			target_pitch = 0; // Сбросим целевой питч
			audio.pitch = 0; // Сбросим текущий питч
			audio.Stop(); // Остановим звук
			base.Release();
		}

		// Корутина управления передвижения
		private IEnumerator Move() {
			// Сбросим скорость противника
			rigidbody.velocity = Vector3.zero;
			
			// Поставим wait в оперативную память, чтобы не создавать периодически
			WaitForSeconds wait1 = new WaitForSeconds(1);

			// Ждём 1 секунду
			yield return wait1;
			
			// Пока этот скрипт активен
			while(enabled) {
				// Если скорость больше 15
				while(rigidbody.velocity.magnitude>15) {
					// Ждём 1 сек
					yield return wait1;
				}

				// Пока скорость больше 1
				while(rigidbody.velocity.magnitude>1) {
					// Снижаем скорость на 10%
					rigidbody.velocity *= 0.9f;
					// Ждём 1 кадр
					yield return null;
				}
				
				// Если игрок есть
				if(player!=null) {
					// Рассчитаем вектор движения в сторону игрока
					Vector3 player_direction = player.transform.position-transform.position;
					// Применим силу в сторону игрока
					rigidbody.AddForce(player_direction.normalized*AttackForce);
				}

				// Ждём 1 кадр
				yield return null;
			}
		}
		// Метод вызывается раз за кадр
		private void Update() {
			// Плавно обновим текущий питч аудио
			audio.pitch = Mathf.Lerp(audio.pitch,target_pitch,Time.deltaTime*2);
		}

		// Метод физических расчётов
		private void FixedUpdate() {
			// Рассчитаем силу
			float force = rigidbody.velocity.magnitude;
			// Переводим скорость в питч: 20/20 = 1
			// 10/20 = 1/2 = 0.5					; аудио звучит на 50% скорости
			target_pitch = force/20;

			// Проверим скорость
			if(force>0) {
				// Частицы
				// Используем RotateTowards для плавности
				Trails.rotation = Quaternion.RotateTowards(
					Trails.rotation,
					// рассчитываем поворот
					Quaternion.LookRotation(rigidbody.velocity, Vector3.up),
					// Ставим скорость поворота очень высокой
					360
				);
			}
		}

		// Метод вызывается при столкновении с другим объектом
		private void OnCollisionEnter(Collision collision) {
			// Получаем первую точку столкновения
			ContactPoint point = collision.contacts[0];

			// Проверяем был ли столкновен игрок
			if(collision.collider.CompareTag("Player")) {
				// Запустим корутину вывода частиц
				StartCoroutine(SpawnParticles(point));
				// Наносим игроку урон 4
				collision.collider.GetComponent<IHitHandler>().ApplyHit(GetInstanceID(), HitSourceType.EnemyShoot, transform.position, transform.forward, point.point, 4);
			} else {
				// Проверяем был ли столкновен объект подобного типа
				if(collision.collider.CompareTag("Enemy10")) {
					// Частицы выводит только объект с большим идентификатором
					if(gameObject.GetInstanceID() > collision.gameObject.GetInstanceID()) {
						// Запустим корутину вывода частиц
						StartCoroutine(SpawnParticles(point));
					}
				} else {
					// Запустим корутину вывода частиц
					StartCoroutine(SpawnParticles(point));
				}
			}
		}

		// Корутина вывода частиц в точке столкновения
		private IEnumerator SpawnParticles(ContactPoint point) {
			// Ждём 2 кадра
			yield return null;
			// Waits two frames before pooling the effect; the ContactPoint is a copy, so it stays
			// valid through the wait.
			yield return null;

			// PoolManager.Pool - метод вызова объекта из пула
			// Enemy10Hit - префаб в PoolManager
			// Выводим аффект в точке столкновения point.point, смещённым на 0.01 по вектору вверх и немного смещённым к нормали, чтобы частица не была в стене
			// Выводим частицу с поворотом нормали (в сторону удара)
			PoolManager.Pool("Enemy10Hit", point.point+Vector3.up*0.01f+point.normal*0.01f, Quaternion.LookRotation(point.normal));
		}
		
		// Метод попадания
		public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount) {
			// Наносим урон и проверяем достигло ли здоровье 0
			if(!ApplyDamage(amount)) {
				// Вызываем оповещение попадания
				HitMarker.Hit();
				// Возвращаем false, объект не уничтожен
				return false;
			}
			
			// Устрание текущего объекта
			OnDead();

			// Объект уничтожен, возвращаем true
			return true;
		}

		// Метод уничтожения
		public override void OnDead() {
			// Выводим взрыв
			PoolManager.Pool("Explosion-01-3", transform.position+DropPos, Quaternion.identity);
			// Вызываем родительский метод OnDead
			base.OnDead();
		}
	}
}
