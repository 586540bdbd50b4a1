/*
 * Builds a JSON description of this device from Unity's SystemInfo and Application: model, unique
 * identifier, platform name and app version.
 */
using SimpleJSON;
using UnityEngine;

namespace Oblerio
{
	/// <summary>
	/// This device, as sent with analytics and purchases.
	/// </summary>
	public static class DeviceInfo
	{
		public static string SERIAL
		{
			get { return SystemInfo.deviceUniqueIdentifier; }
		}

		public static JSONNode Value
		{
			get
			{
				// A new object is built on each read, so a caller's added fields never reach later
				// reads.
				var value = new JSONClass();
				value["model"] = SystemInfo.deviceModel;
				value["serial"] = SERIAL;
				value["platform"] = Application.platform.ToString();
				value["version"] = Application.version;
				return value;
			}
		}
	}
}
