using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Oblerio
{
	
	/// <summary>
	/// Full-screen fade on one Image; the static helpers act on the first Fade found in the scene.
	/// </summary>
	public class Fade : MonoBehaviour
	{
		public Image FadeImage;
		public float FadeSpeed = 3.0f;
	
		public Color FadeInColor;	// colour for fading in (should be clear)
		public Color FadeOurColor;	// colour for fading out (black or white usually)
	
	
		// OnEnable called when object is created
		void OnEnable () {
			FadeIn();
		}
	
		// main private coroutine to fade in and out
		IEnumerator fade (Color from, Color to, bool disable_canvas, System.Action callback)
		{
			if (!FadeImage.enabled) {
				FadeImage.enabled = true;
			}
			float i=0.0f;
			// Runs on unscaled time, so fades keep their speed while time is slowed; FadeSpeed 3
			// takes about a third of a second.
			while (i < 1.0f) {
				FadeImage.color = Color.Lerp(from, to, i);
				yield return null;
				i += Time.unscaledDeltaTime * FadeSpeed;
			}
			FadeImage.color = to;
			// Fading in hides the image at the end; fading out leaves it covering the view.
			FadeImage.enabled = !disable_canvas;
			if (callback != null) {
				callback ();
			}
		}
	
	
		// PUBLIC Static methods 
		// to fade in and out
	
		public static void FadeIn() {
			var fade = FindObjectOfType<Fade>();
			if (fade != null)
				fade.StartCoroutine(fade.fade(fade.FadeOurColor, fade.FadeInColor, true, null));
		}
	
		/// <summary>
		/// With no Fade in the scene the callback runs at once.
		/// </summary>
		public static void FadeOut(System.Action callback) {
			var fade = FindObjectOfType<Fade>();
			if (fade != null)
				fade.StartCoroutine(fade.fade(fade.FadeInColor, fade.FadeOurColor, false, callback));
			else if (callback != null)
				callback ();
		}
	}
}
