/*
 * Connects to a remote controller found by broadcast discovery. Start opens a socket on port 23456
 * that listens for broadcasts. The first broadcast heard makes it connect to the sender, and the
 * connected flag blocks further attempts until a disconnect. Each message's first byte selects the
 * handler in MessageHandlers. Update pumps the socket every frame, and the object survives scene
 * changes.
 */
using System;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;

namespace Oblerio
{
	public class RemoteControlConnection : MonoBehaviour
	{
		public event Action OnConnected;

		[HideInInspector]
		public NetworkSocket Socket;
		public NetworkConnection Connection;
		public NetworkConnectionMessageHandlers MessageHandlers = new NetworkConnectionMessageHandlers();
		bool connected;

		void Start()
		{
			Socket = new NetworkSocket();
			Socket.SocketPort = 23456;
			Socket.Broadcast.ListeningEnabled = true;
			Socket.Broadcast.NetworkVersion = 1;
			Socket.Broadcast.Key = 1;
			Socket.OnBroadcast += Socket_OnBroadcast;
			Socket.OnConnection += Socket_OnConnection;
			Socket.Init();
			// Kept across loads so the link survives scene changes requested by the server.
			DontDestroyOnLoad(gameObject);
		}

		void Socket_OnBroadcast(string address, int port, byte[] message)
		{
			if(connected)
				return;

			// Set before the connect completes, so broadcasts heard while connecting do not start
			// a second attempt.
			connected = true;
			Socket.Connect(address, port);
		}

		void Socket_OnConnection(NetworkConnection connection)
		{
			Connection = connection;
			connection.OnReceive += Connection_OnReceive;
			connection.OnDisconnect += Connection_OnDisconnect;
			OnConnected();
		}

		void Connection_OnReceive(NetworkConnection connection, int channel_id, byte[] data)
		{
			var reader = new TpsNetworkReader(data);
			// The reader is left after the type byte, so a handler reads only the message body.
			var type = reader.ReadMessageType();
			if(MessageHandlers.ContainsKey(type))
			{
				var handler = MessageHandlers[type];
				handler(connection, reader, channel_id, data);
			}
			else
			{
				Debug.LogError("RemoteControl | MessageHandler not defined | " + type.ToString());
			}
		}

		void Connection_OnDisconnect(NetworkConnection cn)
		{
			connected = false;
		}

		void Update()
		{
			Socket.Receive();
		}
	}
}
