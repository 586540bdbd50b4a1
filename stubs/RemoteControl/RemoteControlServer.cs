// Stand-in for the remote-control server: broadcasts to the devices' port 23456, prints what they report and sends them ChangeScene.
using System;
using System.Collections.Generic;
using Oblerio;
using UnityEngine.Networking;

namespace RemoteControl
{
	public class RemoteControlServer
	{
		public const int DefaultPort = 23457;
		const int ClientPort = 23456;

		// What the server received and sent, one line each, as printed.
		public readonly List<string> Log = new List<string>();
		public readonly List<int> Connections = new List<int>();
		// Sent as ChangeScene to every device that connects, if set.
		public string SceneOnConnect;

		int host = -1;
		int channel;
		byte[] buffer = new byte[1024];
		TpsNetworkWriter writer = new TpsNetworkWriter();

		// Binds its own host (the devices bind 23456) and broadcasts key 1, version 1, subversion 1 every second.
		public bool Start(int port)
		{
			NetworkTransport.Init();
			var config = new ConnectionConfig();
			channel = config.AddChannel(QosType.AllCostDelivery);
			config.AddChannel(QosType.Unreliable);
			host = NetworkTransport.AddHost(new HostTopology(config, 10), port);
			byte error;
			return host >= 0 && NetworkTransport.StartBroadcastDiscovery(host, ClientPort, 1, 1, 1, null, 0, 1000, out error);
		}

		public void Poll()
		{
			NetworkEventType type;
			do
			{
				int connection, channel_id, size;
				byte error;
				type = NetworkTransport.ReceiveFromHost(host, out connection, out channel_id, buffer, buffer.Length, out size, out error);
				switch(type)
				{
					case NetworkEventType.ConnectEvent:
						Connections.Add(connection);
						Print(connection, "connected");
						if(SceneOnConnect != null)
							Send(connection, NetworkMessageType.ChangeScene, SceneOnConnect);
						break;
					case NetworkEventType.DataEvent:
						Print(connection, error == 0 ? Describe(buffer) : "error " + error);
						break;
					case NetworkEventType.DisconnectEvent:
						Connections.Remove(connection);
						Print(connection, "disconnected");
						break;
				}
			} while(type != NetworkEventType.Nothing);
		}

		public void SendChangeScene(string scene)
		{
			Send(NetworkMessageType.ChangeScene, scene);
		}

		// A message [u8 type][str text] to every connected device.
		public void Send(NetworkMessageType type, string text)
		{
			foreach(var connection in Connections)
				Send(connection, type, text);
		}

		void Send(int connection, NetworkMessageType type, string text)
		{
			writer.Write(type);
			writer.Write(text);
			var data = writer.ToArray();
			byte error;
			NetworkTransport.Send(host, connection, channel, data, data.Length, out error);
			Print(connection, "sent " + type + " | " + text);
		}

		static string Describe(byte[] data)
		{
			var reader = new TpsNetworkReader(data);
			var type = reader.ReadMessageType();
			try
			{
				if(type == NetworkMessageType.ClientInfo)
					return type + " | " + reader.ReadString() + " | " + reader.ReadString();
				if(type == NetworkMessageType.SceneLoaded)
					return type + " | " + reader.ReadString();
			}
			catch(IndexOutOfRangeException)
			{
			}
			return type.ToString();
		}

		void Print(int connection, string line)
		{
			line = connection + " | " + line;
			Log.Add(line);
			Console.WriteLine("RemoteControl | " + line);
		}
	}
}
