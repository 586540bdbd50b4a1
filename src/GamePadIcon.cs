using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
	/// <summary>
	/// The gamepad picture of the calibration scene, one image per button to calibrate.
	/// </summary>
	public class GamePadIcon : MonoBehaviour
	{
		public Image Action1;
		public Image Action2;
		public Image Action3;
		public Image Action4;
		public Image Start;

		public Color DarkColor = Color.grey;

		public void ResetColors(Color color)
		{
		}

		public void BlinkOn(Image image)
		{
		}

		public void BlinkOff(Image image)
		{
		}
	}
}
