using System.Collections;
using UnityEngine;

namespace Oblerio
{
	/// <summary>
	/// Game time scale and the project's time format.
	/// </summary>
	public static class GameTime
	{
		static SlowMoRunner runner;

		public static float Scale
		{
			get { return Time.timeScale; }
			set { Time.timeScale = value; }
		}

		public static float Delta
		{
			get { return Time.deltaTime; }
		}

		/// <summary>
		/// 125.7 s gives "2:05".
		/// </summary>
		public static string Format(float seconds)
		{
			return string.Format("{0}:{1:00}", (int)seconds / 60, (int)seconds % 60);
		}

		/// <summary>
		/// Eases the scale down to scale over fade_in, holds it, then eases back to 1 over fade_out;
		/// all in real seconds. A new slow motion replaces the one running.
		/// </summary>
		public static void SlowMo(float scale, float fade_in, float hold, float fade_out)
		{
			if (runner == null)
			{
				runner = new GameObject("GameTime").AddComponent<SlowMoRunner>();
				Object.DontDestroyOnLoad(runner.gameObject);
			}
			runner.StopAllCoroutines();
			runner.StartCoroutine(SlowMoRoutine(scale, fade_in, hold, fade_out));
		}

		static IEnumerator SlowMoRoutine(float scale, float fade_in, float hold, float fade_out)
		{
			float from = Scale;
			for (float t = 0; t < fade_in; t += Time.unscaledDeltaTime)
			{
				Scale = Mathf.Lerp(from, scale, t / fade_in);
				yield return null;
			}
			Scale = scale;

			for (float t = 0; t < hold; t += Time.unscaledDeltaTime)
				yield return null;

			for (float t = 0; t < fade_out; t += Time.unscaledDeltaTime)
			{
				Scale = Mathf.Lerp(scale, 1, t / fade_out);
				yield return null;
			}
			Scale = 1;
		}

		class SlowMoRunner : MonoBehaviour { }
	}
}
