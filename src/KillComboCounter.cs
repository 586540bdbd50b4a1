/*
 * Turns "enemy.death" EventBus events into kill combos. A kill within one second of the previous
 * one extends the count. From the second kill it shows a rising "COMBO xN" canvas facing away from
 * the player. From the third kill it slows GameTime to 1/count. Update runs the timers, logs each
 * finished combo to analytics and eases time back to 1.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
	public class KillComboCounter : MonoBehaviour
	{
		public Canvas Canvas;
		public Text Text;

		public Color[] Colors;

		float timer;
		float GameTimeScale = 1;
		int count;
		float canvas_timer;
		float slowmo_timer;

		Vector3 canvas_scale;

		Player player;

		void Awake()
		{
			Text.text = string.Empty;
			canvas_scale = Canvas.transform.localScale;

			FindObjectOfType<PlayerBodySpawn> ().OnSpawn (OnPlayerBodySpawned);
		}

		void OnPlayerBodySpawned(Player player)
		{
			this.player = player;
		}

		void OnEnable()
		{
			EventBus.Subscribe ("enemy.death", OnEnemyDeath);
		}
		void OnDisable()
		{
			EventBus.UnSubscribe ("enemy.death", OnEnemyDeath);
		}

		void OnEnemyDeath(object obj)
		{
			if ((obj as Enemy).UseInCombo == false) {
				return;
			}

			timer = 1.0f;
			count++;
			if (count > 1) {
				// The canvas is positioned only when no combo text is showing. Later kills in the
				// same display leave it where it is.
				if (canvas_timer == 0) {
					Canvas.transform.position = (obj as Component).transform.position + Vector3.up*3.0f;
					Canvas.transform.rotation = Quaternion.LookRotation (Canvas.transform.position - player.transform.position, Vector3.up);
				}

				Text.text = "COMBO x" + count;
				// The colour index is count-2, capped at 4. So x2 uses Colors[0], and x6 and
				// beyond use Colors[4].
				Text.color = (count - 2 < 4)? Colors [count - 2] : Colors [4];

				Canvas.transform.localScale = canvas_scale + Vector3.one*(count-1)/1000.0f;
				canvas_timer = 3.0f;

				if (count > 2) {
					// For example, a third kill sets the scale to 1/3 and holds it for one
					// unscaled second.
					GameTime.Scale = GameTimeScale = 1.0f / count;
					slowmo_timer = 1.0f;
				}
			}
		}

		void Update()
		{
			if (timer > 0) {
				timer -= Time.deltaTime;
				if (timer <= 0) {
					timer = 0;
					count = 0;
				}
			}

			if (canvas_timer > 0) {
				canvas_timer -= Time.deltaTime;
				Canvas.transform.position += Vector3.up * Time.deltaTime * 2.0f;
				if (canvas_timer <= 0) {
					AnalyticsApi.LogEvent (this.gameObject.name, "kill.combo", 
						"combo", Text.text);

					Text.text = string.Empty;
					canvas_timer = 0;

				}
			}

			// After the hold, game time climbs back at 0.5 per real second: from 1/3 that takes
			// about 1.33 s. A paused game (scale 0) stays paused; the climb goes on after the pause.
			if (slowmo_timer > 0) {
				slowmo_timer-=Time.unscaledDeltaTime;
			} else if (GameTimeScale < 1 && GameTime.Scale > 0) {
				GameTime.Scale = (GameTimeScale += Time.unscaledDeltaTime/2);
				if (GameTimeScale > 1) {
					GameTime.Scale = GameTimeScale = 1;
				}
			}
		}
	}
}
