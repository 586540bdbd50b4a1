using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio {
	// Класс самонаводящейся ракеты
	public class Missile : PoolItem {
		// Скорость поворота
		public float RotateSpeed = 1;
		// Скорость движения
		public float MoveSpeed = 1;
		// Скорость вращения
		public float RollSpeed = 1;
		// Объект с частицами
		public GameObject ExplosionPrefab;

		// Объект игрока
		private Player player;
		// Физический объект
		private Rigidbody rb;
		// Коллайдер объекта
		private Collider collider;

		// Метод Start вызывается перед обновлением первого кадра.
		private void Start() {
			// Получим компонент Rigidbody из этого объекта
			rb = GetComponent<Rigidbody>();

			// Подписываемся на появление игрока через метод OnPlayerSpawn
			FindObjectOfType<PlayerBodySpawn>().OnSpawn(OnPlayerSpawn);
		}

		// Вызывается при активации из пула
		public override void Activate() {
			// Вызываем родительский класс Activate
			base.Activate();

			// The collider is off for the first 0.5 s so the missile does not hit its launcher and
			// explode at once.
			StartCoroutine(Launch());
		}

		// Корутина запуска
		private IEnumerator Launch() {
			// Проверим установлен ли коллайдер
			if(collider==null) {
				// Назначаем компонент Collider
				collider = GetComponent<Collider>();
			}
			
			// Отключаем компонент Collider
			collider.enabled = false;

			// Ждём 0.5 сек
			yield return new WaitForSeconds(0.5f);

			// Повторно включаем Collider
			collider.enabled = true;
		}

		/// <summary>
		/// Registered in Start, which runs once, so the subscription is not repeated on pool reuse.
		/// </summary>
		private void OnPlayerSpawn(Player player) {
			this.player = player;
		}

		// Метод взрыва
		// Вызывается при столкновении с объектом или игроком
		public void Explode() {
			// Вызываем объект взрыва
			GameObject explosion = Instantiate(ExplosionPrefab, transform.position, Quaternion.identity);
			
			// Удаляем объект с частицами взрыва через 1.2 секунды
			Destroy(explosion, 1.2f);

			
			// Отключаем управление объектом
			enabled = false;

			// Удаляем текущий объект ракеты
			Destroy(gameObject);
		}
		
		// Метод физических расчётов
		private void FixedUpdate() {
			// Рассчитываем движения объекта
			// Используем MovePosition чтобы рассчитывать физичсекие столкновения в процессе игры
			rb.MovePosition(
				// Позиция движения
				transform.position + // Текущая позиция объекта
				transform.forward*	 // Направление движения
				MoveSpeed*			 // Скорость движения
				Time.fixedDeltaTime	 // Интервал физического шага в секундах
			);
		}

		// Метод вызываемый каждый кадр
		private void Update() {
			// Проверяем объект игрока
			if(player==null) {
				// Without a player the missile flies straight along its current forward.
				return;
			}

			// Назначаем позицию ракеты
			Vector3 current_pos = transform.position;
			// Назначаем позицию игрока
			Vector3 look_at = player.transform.position+Vector3.up*1.6f;

			// Плавно обновляем поворот ракеты в сторону игрока
			transform.rotation = Quaternion.RotateTowards(
				transform.rotation,							// Текущий поворот
				Quaternion.LookRotation(look_at-current_pos), // Целевой поворот
				RotateSpeed*Time.deltaTime					// Скорость в секунду
			);
		}

		// Вызывается при столкновении
		private void OnCollisionEnter(Collision collision) {
			// Осуществляем взрыв
			Explode();
		}
	}
}
