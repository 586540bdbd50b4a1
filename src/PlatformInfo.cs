using UnityEngine;
using UnityEngine.VR;

namespace Oblerio
{
	/// <summary>
	/// The build this player is: an Android player with a VR device is the Gear VR build.
	/// </summary>
	public static class PlatformInfo
	{
		public static BuildType BuildType
		{
			get
			{
				switch (Application.platform)
				{
					case RuntimePlatform.Android:
						return VRDevice.isPresent ? BuildType.GearVR : BuildType.GooglePlay;
					case RuntimePlatform.WindowsPlayer:
						return VRDevice.isPresent ? BuildType.WindowsRift : BuildType.Windows;
					case RuntimePlatform.OSXPlayer:
						return BuildType.MacOSX;
				}
				return BuildType.None;
			}
		}

		public static bool IsGearVR
		{
			get { return BuildType == BuildType.GearVR; }
		}
	}
}
