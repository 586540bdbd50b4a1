using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Oblerio
{
	/// <summary>
	/// The open games heard on the LAN, keyed by IP: it listens for the servers' discovery
	/// broadcasts (whose message is the game's name) and drops a game not heard for Timeout seconds.
	/// </summary>
	public class GameDiscovery : MonoBehaviour
	{
		public class OpenGame
		{
			public string IP;
			public string Name;
			public float LastHeard;
		}

		/// <summary>
		/// The servers broadcast to port 11000 with key 1 and version 7, as ServerConnection hears
		/// them.
		/// </summary>
		public NetworkSocket Socket = new NetworkSocket { SocketPort = 11000, Broadcast = new NetworkSocket.BroadcastParams { ListeningEnabled = true, NetworkVersion = 7 } };
		public float Timeout = 5;

		public Dictionary<string, OpenGame> OpenGames = new Dictionary<string, OpenGame>();

		public event Action<OpenGame> GameCreated;
		public event Action<OpenGame> GameRemoved;

		void Awake()
		{
			Socket.OnBroadcast += Socket_OnBroadcast;
			Socket.Init();
		}

		void OnDestroy()
		{
			// Frees the port for the game scene's ServerConnection.
			NetworkTransport.RemoveHost(Socket.SocketID);
		}

		void Update()
		{
			Socket.Receive();

			foreach (var game in OpenGames.Values.Where(g => Time.unscaledTime - g.LastHeard > Timeout).ToList())
			{
				OpenGames.Remove(game.IP);
				GameRemoved?.Invoke(game);
			}
		}

		void Socket_OnBroadcast(string ip, int port, byte[] message)
		{
			OpenGame game;
			if (!OpenGames.TryGetValue(ip, out game))
			{
				game = OpenGames[ip] = new OpenGame { IP = ip, Name = new NetworkReader(message).ReadString() };
				GameCreated?.Invoke(game);
			}
			game.LastHeard = Time.unscaledTime;
		}
	}
}
