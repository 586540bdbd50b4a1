/*
 * Wraps the low-level NetworkTransport API for one host. Init must run first: it adds a reliable
 * and an unreliable channel, opens the host on SocketPort, and may start broadcast listening.
 * Receive is meant to be called repeatedly, for example once per frame. It drains every queued
 * transport event and dispatches each to a virtual handler. Those handlers keep Connections keyed
 * by connection id, building a NetworkConnection on connect and removing it on disconnect.
 * Payloads are copied out of the shared buffers before they are handed on.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace Oblerio
{
	[System.Serializable]
	public class NetworkSocket
	{
		[System.Serializable]
		public class BroadcastParams
		{
			public bool ListeningEnabled;
			public int Key = 1;
			public int NetworkVersion = 1;
			public int Interval = 1;
			public int Port;
		}

		/// <summary>
		/// Both buffers are reused for every event. Any payload passed on must be copied, or the
		/// next event overwrites it.
		/// </summary>
		const int broadcast_message_size = 1024;
		const int receive_message_size = 1024;
		byte[] broadcast_message_buffer = new byte[broadcast_message_size];
		byte[] receive_message_buffer = new byte[receive_message_size];

		public event Action<string, int, byte[]> OnBroadcast;
		public event Action<NetworkConnection> OnConnection;

		[HideInInspector]
		public int ReliableChannelID;

		[HideInInspector]
		public int UnreliableChannelID;

		[HideInInspector]
		public int SocketID;

		public BroadcastParams Broadcast = new BroadcastParams();
		public int SocketPort;
		public ConnectionConfig Config = new ConnectionConfig();
		public Dictionary<int, NetworkConnection> Connections = new Dictionary<int, NetworkConnection>();

		/// <summary>
		/// Channel ids come from the order of AddChannel calls, so they are taken before AddHost
		/// builds the topology from Config.
		/// </summary>
		public void Init()
		{
			NetworkTransport.Init();

			ReliableChannelID = Config.AddChannel(QosType.AllCostDelivery);
			UnreliableChannelID = Config.AddChannel(QosType.Unreliable);

			// Accepts at most 10 simultaneous connections on this host.
			var topo = new HostTopology(Config, 10);

			SocketID = NetworkTransport.AddHost(topo, SocketPort);

			if(Broadcast.ListeningEnabled)
			{
				ListenBroadcast();
			}
		}

		/// <summary>
		/// Returns the transport error byte, where 0 means success. Init ignores that value.
		/// </summary>
		public byte ListenBroadcast()
		{
			byte error;
			NetworkTransport.SetBroadcastCredentials(SocketID, Broadcast.Key, Broadcast.NetworkVersion, Broadcast.NetworkVersion, out error);

			return error;
		}

		public void Connect(string ip, int port)
		{
			byte error;
			NetworkTransport.Connect(SocketID, ip, port, 0, out error);
			if(error != 0)
				Debug.LogError("Connect Error: " + error);
		}

		public void Shutdown()
		{
			NetworkTransport.Shutdown();
		}

		/// <summary>
		/// Keeps reading until the transport reports Nothing, so a single call handles every event
		/// queued since the last one.
		/// </summary>
		public void Receive()
		{
			int recConnectionId;
			int recChannelId;
			int dataSize;

			NetworkEventType networkEvent;
			do
			{
				networkEvent = NetworkTransport.ReceiveFromHost(SocketID, out recConnectionId, out recChannelId,
					receive_message_buffer, receive_message_size, out dataSize, out byte error);

				// Errors are only logged, and the event is still dispatched below.
				if(error != 0)
					Debug.Log(networkEvent + ": " + error);

				switch(networkEvent)
				{
					case NetworkEventType.BroadcastEvent:
						OnBroadcastEvent(recConnectionId, recChannelId, receive_message_buffer, receive_message_size, dataSize, error);
						break;

					case NetworkEventType.ConnectEvent:
						OnConnectEvent(recConnectionId, recChannelId, receive_message_buffer, receive_message_size, dataSize, error);
						break;

					case NetworkEventType.DataEvent:
						OnDataEvent(recConnectionId, recChannelId, receive_message_buffer, receive_message_size, dataSize, error);
						break;

					case NetworkEventType.DisconnectEvent:
						OnDisconnectEvent(recConnectionId, recChannelId, receive_message_buffer, receive_message_size, dataSize, error);
						break;
				}
			} while(networkEvent != NetworkEventType.Nothing);
		}

		/// <summary>
		/// A null payload is sent as zero length. Broadcast.Interval sets how often the transport
		/// repeats it.
		/// </summary>
		public void StartBroadcast(byte[] data)
		{
			byte error;
			bool StartResult = NetworkTransport.StartBroadcastDiscovery(SocketID, Broadcast.Port, Broadcast.Key, Broadcast.NetworkVersion, Broadcast.NetworkVersion, data, data == null ? 0 : data.Length, Broadcast.Interval, out error);
		}

		protected virtual void OnBroadcastEvent(int recConnectionId, int recChannelId, byte[] recBuffer, int bufferSize, int dataSize, byte error)
		{
			if(OnBroadcast != null)
			{
				string senderIp;
				int senderPort;
				NetworkTransport.GetBroadcastConnectionInfo(SocketID, out senderIp, out senderPort, out error);

				int msgSizeOut;
				byte err;
				NetworkTransport.GetBroadcastConnectionMessage(SocketID, broadcast_message_buffer, broadcast_message_size, out msgSizeOut, out err);

				// Only the first msgSizeOut bytes are real message data, so just those are copied
				// out of the reused buffer.
				OnBroadcast(senderIp, senderPort, broadcast_message_buffer.Take(msgSizeOut).ToArray());
			}
		}

		protected virtual void OnConnectEvent(int recConnectionId, int recChannelId, byte[] recBuffer, int bufferSize, int dataSize, byte error)
		{
			string address;
			int port;
			NetworkID network;
			NodeID dstNode;
			byte err;
			// The transport event carries only an id, so the address and port are looked up before
			// the connection object is built.
			NetworkTransport.GetConnectionInfo(SocketID, recConnectionId, out address, out port, out network, out dstNode, out err);
			OnConnectEvent(recConnectionId, recChannelId, address, port, network, dstNode, error);
		}

		protected virtual void OnConnectEvent(int recConnectionId, int recChannelId, string address, int port, NetworkID network, NodeID node, byte error)
		{
			Debug.Log("OnConnectEvent: " + address);
			var cn = new NetworkConnection();
			cn.Socket = this;
			cn.ID = recConnectionId;
			cn.Address = address;
			cn.Port = port;
			// Dictionary.Add throws if this id is already present, so each connect must be matched
			// by a disconnect before the id is reused.
			Connections.Add(recConnectionId, cn);
			if(OnConnection != null)
			{
				OnConnection(cn);
			}
		}

		protected virtual void OnDisconnectEvent(int recConnectionId, int recChannelId, byte[] recBuffer, int bufferSize, int dataSize, byte error)
		{
			Debug.Log("OnDisconnectEvent: " + recConnectionId);
			// A failed connect attempt ends in a disconnect that no connect came before.
			NetworkConnection cn;
			if(!Connections.TryGetValue(recConnectionId, out cn))
				return;
			// Subscribers hear the disconnect while the entry still exists, and only then is it
			// removed.
			cn.Disconnect();
			Connections.Remove(recConnectionId);
		}

		protected virtual void OnDataEvent(int recConnectionId, int recChannelId, byte[] recBuffer, int bufferSize, int dataSize, byte error)
		{
			// Assumes a connect event has already registered this id. The payload is trimmed to
			// dataSize and copied away from the shared buffer.
			var cn = Connections[recConnectionId];
			cn.Receive(recChannelId, recBuffer.Take(dataSize).ToArray());
		}

		public void Send(int connection_id, int channel_id, byte[] buffer)
		{
			byte error;
			NetworkTransport.Send(SocketID, connection_id, channel_id,
				buffer, buffer.Length, out error);
		}
	}
}
