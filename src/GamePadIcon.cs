using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
	/// <summary>
	/// The gamepad picture of the calibration scene, one image per button to calibrate; the button
	/// asked for blinks.
	/// </summary>
	public class GamePadIcon : MonoBehaviour
	{
		public Image Action1;
		public Image Action2;
		public Image Action3;
		public Image Action4;
		public Image Start;

		public Color DarkColor = Color.grey;

		Image blinking;
		Coroutine blink;

		public void ResetColors(Color color)
		{
			foreach (var image in new[] { Action1, Action2, Action3, Action4, Start })
				image.color = color;
		}

		/// <summary>
		/// Blinks the image between white and DarkColor until BlinkOff; one image blinks at a time.
		/// </summary>
		public void BlinkOn(Image image)
		{
			BlinkOff(blinking);
			blinking = image;
			blink = StartCoroutine(Blink(image));
		}

		/// <summary>
		/// Stops at once, leaving the image's colour to the caller.
		/// </summary>
		public void BlinkOff(Image image)
		{
			if (blink == null || image != blinking)
				return;

			StopCoroutine(blink);
			blink = null;
			blinking = null;
		}

		IEnumerator Blink(Image image)
		{
			var wait = new WaitForSeconds(0.25f);
			while (true)
			{
				image.color = Color.white;
				yield return wait;
				image.color = DarkColor;
				yield return wait;
			}
		}
	}
}
