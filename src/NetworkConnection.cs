/*
 * One peer link on a NetworkSocket. Incoming data is re-raised through OnReceive, and outgoing
 * data is routed to the socket with this connection's id.
 */
using System;

namespace Oblerio
{
	public class NetworkConnection
	{
		public event Action<NetworkConnection, int, byte[]> OnReceive;
		public event Action<NetworkConnection> OnDisconnect;

		public NetworkSocket Socket;
		public int ID;
		public string Address;
		public int Port;

		public void Receive(int channel_id, byte[] data)
		{
			if(OnReceive != null)
			{
				OnReceive(this, channel_id, data);
			}
		}

		public void Send(int channel_id, byte[] data)
		{
			Socket.Send(ID, channel_id, data);
		}

		/// <summary>
		/// Raises OnDisconnect once, then drops all subscribers, so no later callback reaches
		/// listeners of a closed link.
		/// </summary>
		public void Disconnect()
		{
			if(OnDisconnect != null)
			{
				OnDisconnect(this);
			}
			OnReceive = null;
			OnDisconnect = null;
		}
	}
}
