/*
 * Lists build targets, with None as the default value of the enum.
 */
using UnityEngine;

namespace Oblerio {
	public enum BuildType {
		None,
		GooglePlay,
		Amazon,
		GearVR,
		Windows,
		WindowsRift,
		MacOSX
	}
}
