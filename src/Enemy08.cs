using System.Collections;
using System.Collections.Generic;
using UnityEngine;
 
namespace Oblerio
{
	/// <summary>
	/// Hovering enemy that strafes toward the most open direction, backs away when the player is
	/// close and fires homing tracers on a timer.
	/// </summary>
	public class Enemy08 : Enemy {
		// Позиция спавна для снарядов
		public Transform BulletSpawnPoint;
		// Интервал между выстрелами
		public float ShootInterval = 4;
		// Частицы отображающие выстрел
		public ParticleSystem ShootParticles;
		// Скорость движения
		public float MoveSpeed = 1;
		// Вектор свободного пространства
		private Vector3 free_direction;
		// Физический объект
		new private Rigidbody rigidbody;

		// Вызываем при активации моба
		public override void Activate() {
			// Вызываем родительский метод Activate();
			base.Activate();

			// Запускаем корутину выстрела
			StartCoroutine(Shoot());
			// Стартуем корутину детектирования свободного пространства
			StartCoroutine(ScanArea());

			// Находим компонент Rigidbody
			if(rigidbody==null) {
				// Looked up once and kept across pool reuse; the coroutines started above only
				// touch it once they are under way, so the lookup order here does not matter.
				rigidbody = GetComponent<Rigidbody>();
			}
		}

		// Корутина стрельбы
		private IEnumerator Shoot() {
			// Проверяем включён ли скрипт
			while(enabled) {
				// Ждём ShootInterval секунд с разбросом
				yield return new WaitForSeconds(Random.Range(ShootInterval-0.2f,ShootInterval+0.2f));

				// Выстрел
				// PoolManager.Pool - создание или получение объекта из пула
				// Enemy08Bullet	- название трасера PoolPrefab
				// BulletSpawnPoint.position	- позиция появления
				// BulletSpawnPoint.rotation	- поворот трасера при создании
				PoolItem bullet_item = PoolManager.Pool("Enemy08Bullet", BulletSpawnPoint.position, BulletSpawnPoint.rotation);

				// Получаем компонент Enemy08Bullet у трасера
				Enemy08Bullet bullet = bullet_item.GetComponent<Enemy08Bullet>();
				
				// Проигрываем звук
				// SoundManager.Play - название вызываемого звука
				// Вызываемый звук = Gun05
				SoundManager.Play("Gun05", BulletSpawnPoint.position);
				// Проигрываем эфект вспышки
				ShootParticles.Play();
			}
		}

		// Корутина детектирования свободного пространства
		private IEnumerator ScanArea() {
			// Vector3 - это X, Y, Z
			Vector3[] vectors = new Vector3[] {
				new Vector3(  1, 0,  0), // ВПРАВО
				new Vector3( -1, 0,  0), // ВЛЕВО
				new Vector3(  0, 0,  1), // ВПЕРЕД
				new Vector3(  0, 0, -1), // НАЗАД
				new Vector3(  1, 0,  1), // ВПРАВО + ВПЕРЕД
				new Vector3( -1, 0,  1), // ВЛЕВО + ВПЕРЕД
				new Vector3(  1, 0, -1), // ВПРАВО + НАЗАД
				new Vector3( -1, 0, -1), // ВЛЕВО + НАЗАД
			};
			
			// Проверяем включён ли скрипт
			while(enabled) {
				// Объявляем переменные максимальной и текущей дистанции
				float max_distance = 0;
				// Each ray starts one unit out along its own direction from the DropPos height.
				// One ray is cast per frame, so a full scan of eight takes eight frames, then
				// waits 2 seconds. An open ray counts as 100; on a tie the earlier vector wins.
				float current_distance = 0;
				// Объявляем вектор максимальной дистанции
				Vector3 max_direction = Vector3.zero;

				// Проходим по массиву векторов
				// FOR цикл, где i - индекс вектора от 0 до vectors.Length
				for(int i=0;i<vectors.Length;i++) {
					// Если рэйкаст попал
					// Physics.Raycast( Начальная_позиция, Вектор_рэйкаста, Ссылка, дистанция )
					// Начальная_позиция = base.transform.position + DropPos + vectors[i]
					// DropPos - высота противника
					// vectors[i] - вектор рэйкаста
					// дистанция = 100
					if(Physics.Raycast( base.transform.position+DropPos+vectors[i], vectors[i], out RaycastHit hit, 100 )) {
						// То назначаем в current_distance значение расстояния при попадании
						current_distance = hit.distance;
					} else {
						// Если не попали
						current_distance = 100;
					}

					// Если текущее расстояние больше максимального
					if(current_distance>max_distance) {
						// Назначаем текущее расстояние максимальным
						max_distance = current_distance;
						// Назначаем вектор максимального расстояния
						max_direction = vectors[i];
					}

					// Ждём 1 кадр
					yield return null;
				}

				// Назначаем вектор свободного пространства
				free_direction = max_direction.normalized;

				// Ждём 2 секунды
				yield return new WaitForSeconds(2);
			}
		}

		/// <summary>
		/// Forces add up. Under 50 units the drone pushes along free_direction; under 20 it also
		/// pushes directly away from the player. At 15 units with MoveSpeed 1, both pushes act at
		/// once, each of size 1.
		/// </summary>
		private void FixedUpdate() {
			// player comes from the Enemy base class; with no player the drone does not move.
			if(player==null) {
				return;
			}

			// Назначаем дальность до игрока
			float distance_to_player = Vector3.Distance(player.transform.position,transform.position);
			// Обнуляем вектор движения
			Vector3 direction = Vector3.zero;
			// Если дистанция меньше 50
			if(distance_to_player<50) {
				// Двигаем в назначенном векторе
				direction += free_direction*MoveSpeed;
			}
			// Если раастояние меньше 20
			if(distance_to_player<20) {
				// Двигаем в противоположый стороне от игрока
				Vector3 in_oposite = transform.position-player.transform.position;
				// If the player stands exactly on this position the offset is zero and normalized
				// gives zero, so no push results.
				direction += in_oposite.normalized*MoveSpeed;
			}

			// Применяем силу
			rigidbody.AddForce(direction);
			// Проверяем скорость, если выше 10 m/s то
			if(rigidbody.velocity.magnitude>10) {
				// Замедляем
				rigidbody.velocity *= 0.9f;
			}
		}

		// Update is called once per frame
		private void Update() {
			// Рисуем луч свободного пространства визуально
			Debug.DrawRay(transform.position+DropPos+free_direction, free_direction.normalized*10);
		}

		// Метод получения урона
		public bool ApplyHit(int damage_amount) {
			// Выводим текущее здоровье в консоль
			Debug.Log("Health: "+Health);
			// Наносим урон по количественному критерию
			bool destroyed = ApplyDamage(damage_amount);
			// Выводим результат в консоль
			Debug.Log("ApplyHit: "+destroyed+" | "+damage_amount+" | "+Health);
			// Если значение вернулось true то есть объект уничтожен
			if(destroyed) {
				// Вызываем метод OnDead в классе Enemy
				OnDead();
			}
			
			// возвращаем признак уничтожения
			return destroyed;
		}

		// Метод уничтожения
		public override void OnDead() {
			// Вызываем взрыв куба
			PoolManager.Pool("Explosion2", base.transform.position + DropPos, Quaternion.identity);
			// The explosion is pooled before base.OnDead, which may deactivate or release this
			// object.
			base.OnDead();
		}
	}
}
