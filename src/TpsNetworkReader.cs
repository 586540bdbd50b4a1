/*
 * Adds typed reads to NetworkReader. Each enum is one byte except RoomObjectID, which is an Int32,
 * so the sizes must match TpsNetworkWriter.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Oblerio
{
	public class TpsNetworkReader : NetworkReader
	{
		public TpsNetworkReader(byte[] data) : base(data)
		{
		}

		public NetworkMessageType ReadMessageType()
		{
			// Any byte value is cast without checking that it names a defined type.
			return (NetworkMessageType)ReadByte();
		}

		public RoomObjectType ReadSpawnedType()
		{
			return (RoomObjectType)ReadByte();
		}

		public RoomType ReadRoomType()
		{
			return (RoomType)ReadByte();
		}

		public RoomObjectID ReadRoomObjectID()
		{
			return (RoomObjectID)ReadInt32();
		}
	}
}
