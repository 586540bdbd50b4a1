using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio {
	// Ракетная установка
	public class MissileStation01 : Enemy {
		// Голова установки
		public Transform Head;
		// Трубы с ракетами
		public MissileStation01Pipe[] Pipes;
		// Точки запуска ракет
		public Transform[] LaunchPoints;
		// Скорость перезарядки
		public float ReloadSpeed;
		// Множитель перезарядки
		public float ReloadAmplitude;
		// Интервал перезарядки
		public float ReloadInterval;
		// Скорость выстрела
		public float ShootSpeed;
		// Множитель выстрела
		public float ShootAmplitude;
		// Интервал выстрелов
		public float ShootInterval;
		// Множитель здоровья трубы
		public int PipeBaseHealth = 5;

		// Счётчик трубы
		private int LaunchPointIndex;
		// Начальная позиция головы
		private Vector3 head_start;
		// Конечная позиция головы перезарядки
		private Vector3 head_reload_end;
		// Конечная позиция головы выстрела
		private Vector3 head_shoot_end;
		
		// Сохраняем корутину для корректности запуска Enemy
		private Coroutine coroutine;
		// Количество оставшихся труб
		private int active_pipes = 4;

		// Метод Start вызывается перед обновлением первого кадра.
		private void Start() {
			// Рассчитываем параметры головы
			head_start = Head.localPosition; // Начальная позиция головы
			// Both end points come from Head's local position at Start, so later edits to the
			// amplitudes do nothing.
			head_reload_end = Head.localPosition + Vector3.down*ReloadAmplitude; // Нижняя позиция головы при перезарядке
			// Lowest head position at launch, lower than at rest by ShootAmplitude.
			head_shoot_end = Head.localPosition + Vector3.down*ShootAmplitude;
		}
		
			// вызывается при спауне из пула
		public override void Activate() {
			// Вызываем родительский метод Activate
			base.Activate();
		
			// Сбрасываем состояние трубы
			active_pipes = 4;
			foreach(MissileStation01Pipe pipe in Pipes) {
				// Brings back pipes destroyed in the last life, with their health reset to
				// PipeBaseHealth.
				pipe.Restore();
			}
			
			// Подготавливаем физику головы
			Rigidbody head_body = Head.GetComponent<Rigidbody>();
			// Отключаем гравитацию
			head_body.useGravity = false;
			// Включаем кинематику, движение головы рассчитываем сами
			head_body.isKinematic = true;
		}

	/// <summary>
	/// The earlier Run coroutine is stopped first, so re-enabling never leaves two cycles running.
	/// </summary>
	private void OnEnable() {
		// Перезапускаем корутину работы установки
		if(coroutine != null) {
			StopCoroutine(coroutine);
		}
		// Run waits one frame before the first cycle, so Start has filled head_start by the time
		// it is read.
		coroutine = StartCoroutine(Run());
	}

		// Метод запуска ракеты
		private void launch() {
			// Проверяем есть ли труба для текущей точки запуска
			if(Pipes[LaunchPointIndex] != null) {
				// Назначаем объект точки запуска
				Transform launch_point = LaunchPoints[LaunchPointIndex];
				
				// Вызываем ракету
				PoolManager.Pool("Missile01", launch_point.position, launch_point.rotation);
			}

			// Обрабатываем счётчик
			if(LaunchPointIndex==LaunchPoints.Length-1) {
				// Обнуляем счётчик 
				LaunchPointIndex = 0;
			} else {
				// Увеличиваем счётчик
				LaunchPointIndex++;
			}
		}

	// Корутина работы установки
	private IEnumerator Run() {
		// Makes sure only one missile leaves per downward stroke, at the halfway point.
		bool launched = false;

		// One frame of delay before the first cycle, as noted for OnEnable.
		yield return null;

		// Пока объект включён
		while (enabled) {

			// Сбрасываем позицию головы
			Head.localPosition = head_start;

			// Сбразываем позицию труб
			foreach(MissileStation01Pipe pipe in Pipes) {
				if(pipe!=null) {
					// Destroyed pipes are skipped.
					pipe.MoveToStart();
				}
			}

			// Ждём interval
			yield return new WaitForSeconds(ShootInterval);

			// Рассчитываем выстрел
			launched = false;

			// Движение в позицию выстрела
			for(float i=0;i<1;i+=Time.deltaTime*ShootSpeed) {
				// Контролируем условия запуска выброса
				if(i>0.5f && !launched) {
					launched = true;
					// Fires once the stroke passes the halfway mark: with ShootSpeed 2 at 60 fps,
					// that is about 15 frames in.
					launch();
				}
				
				// Перемещаем голову в конечную позицию выстрела
				Head.localPosition = Vector3.Lerp(head_start,head_shoot_end,i);

				// Перемещаем трубы в конечную позицию выстрела
				foreach(MissileStation01Pipe pipe in Pipes) {
					if(pipe!=null) {
						pipe.Lerp(i);
					}
				}
				// Time.deltaTime sets the step, so the stroke takes about 1/ShootSpeed seconds
				// whatever the frame rate.
				yield return null;
			}

			// Обратно в начальную позицию
			for(float i=1;i>0;i-=Time.deltaTime*ShootSpeed) {
				// Переносим на начальную позицию
				Head.localPosition = Vector3.Lerp(head_start, head_shoot_end, i);

				// Перемещаем трубы в начальную позицию
				foreach(MissileStation01Pipe pipe in Pipes) {
					// Pipes follow the head on the return stroke.
					if(pipe!=null) {
						pipe.Lerp(i);
					}
				}

				yield return null;
			}

			// Возвращаем в начальную позицию
			Head.localPosition = head_start; 

			foreach(MissileStation01Pipe pipe in Pipes) {
				if(pipe!=null) {
					pipe.MoveToStart();
				}
			}

			// Set once more, as above, so the head starts the reload from rest.
			Head.localPosition = head_start;
			
			// Reload bob: the head dips by ReloadAmplitude and rises again; the pipes do not move.
			yield return new WaitForSeconds(ReloadInterval);

			// Движение для перезарядки
			for(float i=0;i<1;i+=Time.deltaTime*ReloadSpeed) {
				Head.localPosition = Vector3.Lerp(head_start, head_reload_end, i);
				yield return null;
			}

			// Обратный ход
			for(float i=1;i>0;i-=Time.deltaTime*ReloadSpeed) {
				Head.localPosition = Vector3.Lerp(head_start, head_reload_end, i);
				// The loop ends with i just above 0, and the next cycle resets the head to
				// head_start.
				yield return null;
			}
		}
	}

	// Метод вызывается при уничтожении трубы
	public void PipeDestroied() {
		// Уменьшаем количество труб
		active_pipes--;

		// Если больше нет труб
		if(active_pipes==0) {
			// Включаем физику головы
			Rigidbody head_body = Head.GetComponent<Rigidbody>();
			// With every pipe gone, the head drops under physics and tumbles.
			head_body.useGravity = true;
			head_body.isKinematic = false;
			
			// Добавляем объекту случайный крутящий момент
			head_body.AddTorque(Random.Range(-90f,90f), Random.Range(-90f,90f), Random.Range(-90f,90f));
			
			// Останавливаем работу установки
			if(coroutine!=null) {
				// The cycle is stopped so it does not keep setting localPosition on a
				// non-kinematic head.
				StopCoroutine(coroutine);
			}
			
			// Уничтожаем установку
			OnDead();
		}
	} 
}
}
