using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio {
	// Визуализация попадания по врагу
	// Временно подменяет материал на HitMaterial
	public class EnemyHitMarker : MonoBehaviour {
		// Новый материал
		public Material HitMaterial;
		// Рендеры для подсветки
		public Renderer[] HitRenderers;
		// Продолжительность отображения материала в кадрах
		public int Duration = 7;

		// Идет ли уже подсветка
		// Если значение true, то корутина подсветки уже запущена
		private bool is_hit; 

		// Оригинальные материалы
		private Material[] OriginalMaterials;

		/// <summary>
		/// On the first enable the current materials are taken as the originals; on any later
		/// enable, such as after pool reuse, they are put back, which undoes a flash that was cut
		/// off mid-way.
		/// </summary>
		private void OnEnable() {
		// A disable during the flash stops the coroutine, so the flag is cleared here or Hit would
		// never fire again.
		is_hit = false;

        // Проверяем, сохранены ли оригинальные материалы
			if(OriginalMaterials==null) {
				// Сохраняем оригинальные материалы
				OriginalMaterials = new Material[HitRenderers.Length];
				// Uses sharedMaterial, so the swap touches the shared asset reference, and no
				// per-renderer instance is created.
				for(int i=0;i<HitRenderers.Length;i++) {
					Renderer render = HitRenderers[i];
					OriginalMaterials[i] = render.sharedMaterial;
				}
			} else {
				// Сбросим материалы
				for(int i=0;i<HitRenderers.Length;i++) {
					Renderer render = HitRenderers[i];
					render.sharedMaterial = OriginalMaterials[i];
				}
			}
		}

		// Метод обработки попадания
		public void Hit() {
			// если is_hit false
			if(!is_hit) {
				// Запускаем корутину
				StartCoroutine(update_meterials());
			}
		}
		
	// Корутина подсветки материалов
		private IEnumerator update_meterials() {
			// Устанавливаем is_hit в True
			is_hit = true;
			
			// Обновляем материалы на HitMaterial
			for(int i=0;i<HitRenderers.Length;i++) {
				Renderer render = HitRenderers[i];
				// Further hits during the Duration frames are ignored rather than extending the
				// flash.
				render.sharedMaterial = HitMaterial;
			}

			// Ждём Duration кадров
			for(int d=0;d<Duration;d++) {
				// Counted in frames, not seconds: 7 frames is about 0.12 s at 60 fps.
				yield return null;
			}

			// Возвращаем оригинальные материалы
			for(int i=0;i<HitRenderers.Length;i++) {
				Renderer render = HitRenderers[i];
				render.sharedMaterial = OriginalMaterials[i];
			}

			// Устанавливаем is_hit в False
			is_hit = false;
		}
	}
}
