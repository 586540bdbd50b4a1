using UnityEngine;
 
namespace Oblerio {
	/// <summary>
	/// Moves straight at MoveTarget in FixedUpdate and turns to face it in Update; both read
	/// MoveTarget every frame, so it must be assigned before the first physics step.
	/// </summary>
	public class Enemy06 : Enemy {
		// Transform цели движения
		public Transform MoveTarget;
		// Скорость движения
		public float MoveSpeed;
		// Скорость поворота
		public float RotateSpeed;
 
		/// <summary>
		/// Rigidbody is cached in Start, so FixedUpdate depends on a Rigidbody sitting on this same
		/// object.
		/// </summary>
		private Rigidbody rb;
 
		// Метод Start вызывается перед обновлением первого кадра.
		private void Start() {
			rb = GetComponent<Rigidbody>();
		}

		// Метод просчета физики
		private void FixedUpdate() {
			// Рассчитаем вектор и расстояние направления движения на цель
			Vector3 direction = MoveTarget.position - transform.position;
			// distance is computed but not used below.
			float distance = direction.magnitude;

			// Применим физическое движения с помощью rigidbody

			// Используем MovePosition() не как Translate или position а рассчитывая физические столкновения
			rb.MovePosition(
				transform.position +				 // Текущее положение
				direction.normalized*MoveSpeed*Time.deltaTime // Направление движения * Скорость движения * шаг физики
			);
		}

		// Метод просчета поворотов и клиентских расчётов
		private void Update() {
			// Рассчитаем текущее положение и положение для поворота
			Vector3 current_pos = transform.position;
			// The look target is the raw target position with no height offset, unlike the turrets
			// that aim at the player plus one unit up.
			Vector3 look_at = MoveTarget.position;

			// Обновим поворот в плавном режиме
			// RotateTowards - Изменить это с одного поворота на другой с ограниченной скоростью
			transform.rotation = Quaternion.RotateTowards(
				transform.rotation,							// Текущие поворот
				Quaternion.LookRotation(look_at-current_pos),// Поворот в целевое направление
				RotateSpeed*Time.deltaTime					// Скорость поворота = RotateSpeed*Time.deltaTime
			);
		}
	}
}
