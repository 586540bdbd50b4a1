using UnityEngine;

namespace Oblerio
{
	/// <summary>
	/// Per-rig settings of how the camera target root follows the body's velocity.
	/// </summary>
	public class AlignCameraSettings : MonoBehaviour
	{
		public Vector3 TergetRootAmplitude;
		public float TergetRootLerpRate;
	}
}
