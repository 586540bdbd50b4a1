using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio {
	/// <summary>
	/// Like EnemyHitMarker, but it uses renderer.material, which gives each renderer its own
	/// instance, so only this player flashes.
	/// </summary>
	public class PlayerHitMarker : MonoBehaviour {
		// Материал визуализации
		public Material HitMaterial;
		// Список объектов для отображения урона
		public Renderer[] HitRenderers;
		// Время отображения
		public int Duration = 7;

		// Был ли уже урон
		// Если значение true, значит уже были запущены корутины и их лучше не запускать
		// А синхронизация уже обработала урон, и просто ждёт 7 кадров
		private bool is_hit;
		// Буфер оригинальных материалов
		private Material[] OriginalMaterials;

		// Вызывается при включении объекта
		private void OnEnable() {
			// Сбрасываем статус is_hit
			is_hit = false;

			// Бронируем оригинальные мтериалы
			if(OriginalMaterials==null) {
				// Массив данных оригинальный материалов
				OriginalMaterials = new Material[HitRenderers.Length];
				// The first enable records the originals; later enables put them back after a
				// flash that was cut off.
				for(int i=0;i<HitRenderers.Length;i++) {
					// Получаем рендерер
					Renderer render = HitRenderers[i];
					// Сохраняем оригинальные материалы
					OriginalMaterials[i] = render.material;
				}
			} else {
				// Сбросим материалы
				for(int i=0;i<HitRenderers.Length;i++) {
					Renderer render = HitRenderers[i];
					render.material = OriginalMaterials[i];
				}
			}
		}

		// Метод обработки урона
		public void Hit() {
			// Проверяем статус мигания
			if(!is_hit) {
				// Запускаем корутину подсветки
				StartCoroutine(update_meterials());
			}
		}
		
		// Корутина визуализации урона
		private IEnumerator update_meterials() {
			// Назначаем визуализации урона True
			is_hit = true;
			
			// Назначаем материал подсветки
			for(int i=0;i<HitRenderers.Length;i++) {
				Renderer render = HitRenderers[i];
				// Hits during the flash are ignored; the flash is not extended.
				render.material = HitMaterial;
			}

			// Ждём duration кадров
			for(int d=0;d<Duration;d++) {
				// Counted in frames, not seconds.
				yield return null;
			}

			// Сбрасываем материалы
			for(int i=0;i<HitRenderers.Length;i++) {
				Renderer render = HitRenderers[i];
				render.material = OriginalMaterials[i];
			}

			// Сбрасываем состояние визуализации
			is_hit = false;
		}
	}
}
