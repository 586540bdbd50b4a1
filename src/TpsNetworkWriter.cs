/*
 * Adds typed writes that mirror TpsNetworkReader. Writing a message type starts a new message.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Oblerio
{
	public class TpsNetworkWriter : NetworkWriter
	{
		public void Write(NetworkMessageType type)
		{
			// Rewinds the writer, so the message type must be written first. Anything written
			// before it is overwritten.
			SeekZero();
			Write((byte)type);
		}

		public void Write(RoomObjectType type)
		{
			Write((byte)type);
		}

		public void Write(RoomType type)
		{
			Write((byte)type);
		}

		public void Write(RoomObjectID uid)
		{
			// Written as four bytes, matching ReadRoomObjectID.
			Write((int)uid);
		}
	}
}
