// Stand-in for the Cardboard VR SDK: the Cardboard component, the Cardboard.SDK instance, Recenter() and the
// distortion-correction setting. There is no headset: recentering is counted and the setting is kept.
using UnityEngine;

public class Cardboard : MonoBehaviour
{
	public enum DistortionCorrectionMethod { None, Native, Unity }

	internal int recentered;

	public static Cardboard SDK;

	public DistortionCorrectionMethod DistortionCorrection = DistortionCorrectionMethod.Unity;

	void Awake()
	{
		if (SDK == null) SDK = this;
	}

	public void Recenter()
	{
		recentered++;
	}
}
