using UnityEngine;
 
namespace Oblerio {
	// Класс для поворота объекта за игроком
	public class TargetToPlayer : MonoBehaviour {
		// Скорость поворота
		public float RotateSpeed;
		// Объект игрока
		private Player player;

		// Метод Start вызывается перед обновлением первого кадра.
		private void Start() {
			// Регистрируем обработчик появления игрока, который сохранит его в player
			FindObjectOfType<PlayerBodySpawn>().OnSpawn(OnPlayerSpawn);
		}

		/// <summary>
		/// Registered in Start through PlayerBodySpawn.OnSpawn, so player stays null until that
		/// callback fires.
		/// </summary>
		private void OnPlayerSpawn(Player player) {
			this.player = player;
		}

		// Update вызывается один раз за кадр
		private void Update() {
			// Until the player has spawned there is nothing to face, and LookRotation would have
			// no target.
			if(player==null) {
				return;
			}

			// Рассчитаем текущее положение и положение на цели
			Vector3 current_pos = transform.position;
			// Aims one unit above the player's pivot rather than at its feet.
			Vector3 look_at = player.transform.position+Vector3.up;

			// Обновим поворот в плавном режиме
			transform.rotation = Quaternion.RotateTowards(
				transform.rotation,							// Текущие поворот
				Quaternion.LookRotation(look_at-current_pos),// Поворот в целевое направление
				RotateSpeed*Time.deltaTime					// Скорость поворота = RotateSpeed*Time.deltaTime
			);
		}
	}
}
