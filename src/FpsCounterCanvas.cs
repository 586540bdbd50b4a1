/*
 * Copies the shared FpsCounter.FPS value into a Text on every physics step, without rounding.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
	public class FpsCounterCanvas : MonoBehaviour
	{
		public Text Text;

		void FixedUpdate()
		{
			Text.text = FpsCounter.FPS.ToString();
		}
	}
}
