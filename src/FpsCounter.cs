/*
 * Measures frame rate over intervals of unscaled time, shows the result in a Text and publishes it
 * in the static FPS field that other components read.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Oblerio
{
	public class FpsCounter : MonoBehaviour
	{
		/// <summary>
		/// The update interval which you want to update your FPS.
		/// </summary>
		public float UpdateInterval = 1.0f;
		private float accum = 0f;
		private float frames = 0;
		private float timeleft;
		public Text Text;

		public static float FPS = 0;

		void Awake()
		{
			DontDestroyOnLoad(this.gameObject);
			timeleft = UpdateInterval;
		}

		void Update()
		{
			timeleft -= Time.unscaledDeltaTime;
			// Each frame adds timeScale / unscaledDeltaTime: at timeScale 1 a 20 ms frame adds 50.
			// The interval average is therefore the frame rate scaled by game speed, and it reads
			// 0 while the game is paused.
			accum += Time.timeScale / Time.unscaledDeltaTime;
			++frames;

			if (timeleft <= 0.0)
			{
				FpsCounter.FPS = accum / frames;
				Text.text = System.Math.Round(FpsCounter.FPS, 1).ToString() + " FPS";
				accum = 0.0f;
				frames = 0;
				timeleft = UpdateInterval;
			}
		}
	}
}
