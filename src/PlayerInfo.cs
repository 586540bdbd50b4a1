/*
 * Describes a remote player: its id, display name and spawned body.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Oblerio
{
	public class PlayerInfo
	{
		public int ID;
		public string Name;
		public NetworkObject PlayerBody;

		/// <summary>
		/// Does nothing here, leaving subclasses free to add behaviour.
		/// </summary>
		public virtual void DelagateOwnedObjects(PlayerInfo pi)
		{
		}
	}
}
