/*
 * Maps room object types to prefab name strings. None maps to null, meaning no prefab.
 */
using System.Collections.Generic;

namespace Oblerio
{
	public static class RoomObjectPrefabs
	{
		public static readonly Dictionary<RoomObjectType, string> ALL = new Dictionary<RoomObjectType, string>()
		{
			{ RoomObjectType.None, null },
			{ RoomObjectType.Ammo, "NetworkAmmoPickup" },
			{ RoomObjectType.Point, "PointPickup" },
		};
	}
}
