using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Oblerio;
using UnityEngine;
using Xunit;

/// <summary>Multiplayer on the game-server stand-in (issue 7): finding the server, the handshake and the room join.</summary>
public class MultiplayerTests : World
{
	static int FreePort()
	{
		using var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		return ((IPEndPoint)socket.Client.LocalEndPoint).Port;
	}

	static GameServer StartServer(RoomType mode, int port = 0)
	{
		var server = new GameServer();
		Assert.True(server.Start(port > 0 ? port : FreePort(), mode, 60, 1));
		return server;
	}

	/// <summary>Steps frames, polling the servers, until the condition holds.</summary>
	static void Until(Func<bool> condition, params GameServer[] servers)
	{
		StepUntil(() =>
		{
			foreach (var server in servers) server.Poll();
			return condition();
		});
	}

	/// <summary>
	/// The client's side of a team room as the multiplayer scenes hold it: the server object (connection, manager, party
	/// search, reload on disconnect), the session object (its NetworkObject and PlayersManager), the camera spawn and the
	/// connecting notice. Team based, so joining the room spawns no body before a team is picked.
	/// </summary>
	static void ClientScene()
	{
		var camera = Host.Prefab("StandardCamera", typeof(Camera), typeof(StandardPlayerCamera));
		camera.GetComponent<StandardPlayerCamera>().Direction = Make<Transform>("Direction", camera.transform);
		Host.RegisterAsset("StandardCamera", camera);
		Scene(() =>
		{
			new GameObject("Server", typeof(ServerConnection), typeof(ServerNetworkManager), typeof(OnlinePartySearch), typeof(AudioSource), typeof(ServerReloadOnDisconnect));
			var session = new GameObject("Session", typeof(NetworkObject), typeof(PlayersManager));
			session.GetComponent<NetworkObject>().ID = RoomObjectID.GameSession;
			session.GetComponent<PlayersManager>().JoinGameType = RoomType.TeamDeathMatch;
			session.GetComponent<PlayersManager>().TeamBased = true;
			Make<CameraSpawn>().Type = CameraSpawn.CameraType.Standart;
			new GameObject("ConnectingToServerCanvas", typeof(Canvas), typeof(ConnectingToServerCanvas));
		});
		// Start: the client's host binds port 11000 and listens for the server's broadcast.
		Host.Step();
	}

	static T Find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	GameServer Join()
	{
		ClientScene();
		var manager = Find<ServerNetworkManager>();
		bool ready = false;
		manager.OnClientReady += () => ready = true;
		var server = StartServer(RoomType.TeamDeathMatch);
		Until(() => Find<PlayersManager>().RoomId == GameServer.RoomId, server);

		Assert.Contains("OnBroadcastMessage: 127.0.0.1:" + server.Port, Log);
		Assert.True(ready);
		var client = server.Clients.Values.Single();
		Assert.Equal((client.Id, server.ServerID), (manager.ClientID, manager.ServerID));
		Assert.Equal((SystemInfo.deviceModel, true, (int)RoomObjectID.GameSession), (client.Name, client.InRoom, client.Session));
		return server;
	}

	[Fact]
	public void Connect()
	{
		Join();
		Assert.Equal(1000, Find<ServerNetworkManager>().ClientID);
		Assert.Contains("OnJoinRoom: 1", Log);
		Assert.False(Find<ConnectingToServerCanvas>().GetComponent<Canvas>().enabled);
	}

	[Fact]
	public void AServerThatGoesAwayReloadsTheSceneAndTheClientFindsTheNextOne()
	{
		var first = Join();
		first.Stop();
		StepUntil(() => Log.Contains("ReloadOnDisconnect"));
		Host.Step();
		Assert.Equal(-1, Find<ServerNetworkManager>().ClientID);

		var next = StartServer(RoomType.TeamDeathMatch);
		Until(() => Find<PlayersManager>().RoomId == GameServer.RoomId, next);
		Assert.Equal(next.ServerID, Find<ServerNetworkManager>().ServerID);
		Assert.Contains("OnBroadcastMessage: 127.0.0.1:" + next.Port, Log);
	}

	[Fact]
	public void ConnectToManyConnectsToTheEndpointsItIsGiven()
	{
		int port = FreePort();
		var one = StartServer(RoomType.DeathMatch, port);
		Host.NetworkAddress = "127.0.0.2";
		var two = StartServer(RoomType.DeathMatch, port);
		Host.NetworkAddress = "127.0.0.1";
		ConnectToMany many = null;
		Scene(() =>
		{
			many = Make<ConnectToMany>();
			many.Socket = new NetworkSocket();
			many.Addresses = new[] { "127.0.0.1", "127.0.0.2" };
			many.Port = port;
		});
		Until(() => many.Socket.Connections.Count == 2, one, two);
		Assert.Equal(new[] { "127.0.0.1:" + port, "127.0.0.2:" + port }, many.Socket.Connections.Values.Select(c => c.Address + ":" + c.Port).OrderBy(a => a));
	}
}
