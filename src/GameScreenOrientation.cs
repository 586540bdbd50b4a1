/*
 * Flips the screen between the two landscape sides; any other orientation, portrait included, goes
 * to LandscapeLeft.
 */
using UnityEngine;

namespace Oblerio
{
	public static class GameScreenOrientation
	{
		public static void Toggle()
		{
			Screen.orientation = Screen.orientation == ScreenOrientation.LandscapeLeft ? ScreenOrientation.LandscapeRight : ScreenOrientation.LandscapeLeft;
		}
	}
}
