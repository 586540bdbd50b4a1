using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using Oblerio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Multiplayer on the game-server stand-in. The server runs in this process; each
/// other player is a Peer: the engine stand-in and the game loaded again, apart, on the next loopback address.
/// </summary>
public class MultiplayerTests : MissionWorld
{
	/// <summary>The server port of src/Resources/config.json, where a peer's OnlinePartySearch finds the server.</summary>
	const int ConfigPort = 10422;
	readonly List<GameServer> servers = new List<GameServer>();
	readonly List<Peer> peers = new List<Peer>();
	GameServer server;

	/// <summary>
	/// Another player on this machine, as a second process would be: the engine stand-in and the game loaded again in
	/// their own AssemblyLoadContext, so that all their statics (the engine's world, its transport bound to the peer's
	/// loopback address, the game's state) are apart from this test's. The test steps it with its own world and calls
	/// this class's static methods in it.
	/// </summary>
	sealed class Peer : IDisposable
	{
		static readonly string[] own = { "UnityEngine", "Oblerio", "SimpleJSON", "InControl", "OpenIAB", "Cardboard", "Tests" };
		readonly Type tests = new Context().LoadFromAssemblyName(new AssemblyName("Tests")).GetType(nameof(MultiplayerTests));
		List<string> exceptions;

		public Peer(string address)
		{
			exceptions = Get<List<string>>(nameof(Begin), address);
		}

		public T Get<T>(string method, params object[] args)
		{
			return (T)tests.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy).Invoke(null, args);
		}

		public void Call(string method, params object[] args)
		{
			Get<object>(method, args);
		}

		/// <summary>The peer quits: its transport shuts down, which the server hears as a disconnect.</summary>
		public void Dispose()
		{
			if (exceptions == null)
				return;
			Call(nameof(End));
			Assert.Empty(exceptions);
			exceptions = null;
		}

		class Context : AssemblyLoadContext
		{
			protected override Assembly Load(AssemblyName name)
			{
				return own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
			}
		}
	}

	public override void Dispose()
	{
		foreach (var peer in peers)
			peer.Dispose();
		base.Dispose();
	}

	// ---- what a peer's world runs (static, with plain arguments, so that the peer calls its own copy) ----

	static List<string> Begin(string address)
	{
		Host.NetworkAddress = address;
		var exceptions = new List<string>();
		Application.logMessageReceived += (condition, stack, type) =>
		{
			if (type == LogType.Exception) exceptions.Add(condition + "\n" + stack);
		};
		return exceptions;
	}

	static void End() { Host.Reset(); }

	static void Step() { Host.Step(); }

	static void PeerClient(int mode, float x, float z, string extra) { Client((RoomType)mode, new Vector3(x, 0, z), Extra(extra)); }

	/// <summary>A static method of this class that adds objects to a client's scene, by name, for this world or a peer's.</summary>
	static Action Extra(string name)
	{
		return name == null ? null : (Action)Delegate.CreateDelegate(typeof(Action), typeof(MultiplayerTests).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic));
	}

	static void PeerTournament(int team, float x, float z)
	{
		PlayerPrefs.SetInt("TournamentSetup.Team", team);
		Tournament(new Vector3(x, 0, z));
	}

	static bool Joined() { return Find<PlayersManager>().RoomId == GameServer.RoomId; }

	static int Others() { return Find<PlayersManager>().Players.Count; }

	static string Result() { return Find<MatchResultCanvas>().Text.text; }

	static int Health() { return Find<LocalPlayer>().Health.HealthAmount; }

	static void Teleport(float x, float y, float z) { Find<LocalPlayer>().transform.position = new Vector3(x, y, z); }

	/// <summary>Something of the level (a laser, an explosion) kills the local player.</summary>
	static void Die() { Find<LocalPlayer>().Health.ApplyHit(0, HitSourceType.EnvironmentLaser, Vector3.zero, Vector3.zero, Vector3.zero, 10); }

	static int Ammo() { return Find<LocalPlayer>().Shoot.AmmoCount; }

	static int AmmoPickups() { return Object.FindObjectsOfType<NetworkAmmoPickup>().Length; }

	static int Points() { return Object.FindObjectsOfType<NetworkPointPickup>().Length; }

	/// <summary>Where the remote rifle's traces start, then the hit effects' distances along z.</summary>
	static float[] RemoteShots()
	{
		var trace = ((AssaultRifle)Find<WeaponManagerRemote>().Weapons["AssaultRifle"]).BulletTrace.positions[0];
		return new[] { trace.x, trace.y, trace.z }.Concat(Object.FindObjectsOfType<PoolItem>().Where(i => i.name == "Hit").Select(i => i.transform.position.z)).ToArray();
	}

	/// <summary>The player aims at the team's button on the team select canvas and clicks.</summary>
	static void Pick(int team)
	{
		var camera = Find<PlayerCamera>();
		camera.DisableInput();
		var button = Object.FindObjectsOfType<TeamSelectButton>().Single(b => (int)b.TeamID == team);
		camera.Direction.rotation = Quaternion.LookRotation(button.transform.position - camera.Position.position);
		Host.Step(3);
		Assert.Equal(Color.white, button.Text.color);
		Press(KeyCode.Mouse0);
	}

	static void PressKey(int key) { Press((KeyCode)key); }

	static T Find<T>() where T : Object
	{
		return Object.FindObjectOfType<T>();
	}

	// ---- scenes ----

	/// <summary>
	/// A multiplayer client's scene as the game's scenes hold it: the mission's services, floor, camera spawn and spawn
	/// point; the player body spawn, whose body comes with the team; the settings (config); the server object
	/// (connection, manager, party search, reload on disconnect); the session object (GameSession's uid: PlayersManager
	/// with its remote body prefab, the mode's session, a disabled SpectateManager); the match result
	/// and connecting canvases; in team rooms the team select canvas with its three buttons; then what the test adds.
	/// </summary>
	static void Client(RoomType mode, Vector3 spawn = default, Action extra = null, string scene = "Test")
	{
		CameraPrefab();
		Pooled("Explosion-01");
		var player = PlayerPrefab();
		var remote = RemotePrefab(player.GetComponent<WeaponManagerLocal>().WeaponsPrefab);
		var ammo = Pooled("NetworkAmmoPickup", typeof(SphereCollider), typeof(Rigidbody), typeof(NetworkAmmoPickup));
		ammo.GetComponent<Rigidbody>().isKinematic = ammo.GetComponent<SphereCollider>().isTrigger = true;
		Pooled("NetworkPointPickup", typeof(SphereCollider), typeof(NetworkPointPickup)).GetComponent<SphereCollider>().isTrigger = true;
		Host.RegisterScene(scene, () =>
		{
			Services();
			Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400));
			Make<CameraSpawn>().Type = CameraSpawn.CameraType.Standart;
			var body = Make<PlayerBodySpawn>();
			body.Prefab = player;
			body.AutoSpawn = false;
			var point = new GameObject("SpawnPoint");
			point.transform.position = spawn;
			Host.SetTag(point, "SpawnPoint");
			Make<Config>().CunfigUrl = "http://127.0.0.1:9/config.json";
			new GameObject("Server", typeof(ServerConnection), typeof(ServerNetworkManager), typeof(OnlinePartySearch), typeof(AudioSource), typeof(ServerReloadOnDisconnect));
			var session = new GameObject("Session", typeof(NetworkObject), typeof(PlayersManager), mode == RoomType.DeathMatch ? typeof(DeathMatchGameSession) :
				mode == RoomType.TeamDeathMatch ? typeof(TeamDeathMatchGameSession) : typeof(CaptureTheFlagGameSession), typeof(SpectateManager));
			session.GetComponent<NetworkObject>().ID = RoomObjectID.GameSession;
			var players = session.GetComponent<PlayersManager>();
			players.JoinGameType = mode;
			players.TeamBased = mode != RoomType.DeathMatch;
			players.RemotePlayerPrefab = remote;
			session.GetComponent<GameSession>().AmmoCount = 20;
			session.GetComponent<SpectateManager>().enabled = false;
			var result = Make<MatchResultCanvas>();
			result.Text = Make<Text>("Text", result.transform);
			result.WinPanel = Make<Image>("Win", result.transform);
			result.FailPanel = Make<Image>("Fail", result.transform);
			new GameObject("ConnectingToServerCanvas", typeof(Canvas), typeof(ConnectingToServerCanvas));
			if (players.TeamBased)
			{
				var select = new GameObject("TeamSelectCanvas", typeof(Canvas)).AddComponent<TeamSelectCanvas>();
				select.ButtonsLayerMask = 1 << 5;
				foreach (var team in new[] { RoomObjectID.Team1, RoomObjectID.Team2, RoomObjectID.SpectatorTeam })
				{
					var button = Box("Button" + team, new Vector3(((int)team - 22) * 3, 1, 15), new Vector3(2, 1, 0.2f)).gameObject.AddComponent<TeamSelectButton>();
					button.gameObject.layer = 5;
					button.transform.SetParent(select.transform, true);
					button.TeamID = team;
					button.Text = Make<Text>("Text", button.transform);
				}
			}
			extra?.Invoke();
		});
		if (scene == "Test")
		{
			Host.LoadScene(scene);
			Host.Step();
		}
	}

	/// <summary>A remote player's body: kinematic, its collider tagged RemotePlayer, the remote weapons, the spectator camera.</summary>
	static GameObject RemotePrefab(GameObject weapons)
	{
		var remote = Host.Prefab("RemotePlayer", typeof(Rigidbody), typeof(CapsuleCollider), typeof(AudioSource), typeof(TeamPlayer), typeof(PlayerHitMarker),
			typeof(RemotePlayer), typeof(RemotePlayerMove), typeof(WeaponManagerRemote), typeof(AlignSpectatorCamera));
		Host.SetTag(remote, "RemotePlayer");
		remote.GetComponent<Rigidbody>().isKinematic = true;
		var capsule = remote.GetComponent<CapsuleCollider>();
		capsule.center = Vector3.up;
		capsule.height = 2;
		capsule.radius = 0.5f;
		var model = Child(remote, "Model", Vector3.zero, typeof(Animator), typeof(MeshRenderer));
		remote.GetComponent<RemotePlayerMove>().Model = model.GetComponent<Animator>();
		var marker = remote.GetComponent<PlayerHitMarker>();
		marker.HitMaterial = new Material();
		marker.HitRenderers = new Renderer[] { model.GetComponent<MeshRenderer>() };
		var name = Child(remote, "Name", new Vector3(0, 2.5f, 0), typeof(Text));
		remote.GetComponent<RemotePlayer>().NameCanvasRoot = name.transform;
		remote.GetComponent<RemotePlayer>().NameText = name.GetComponent<Text>();
		var manager = remote.GetComponent<WeaponManagerRemote>();
		manager.WeaponsPrefab = weapons;
		manager.AudioSource = remote.GetComponent<AudioSource>();
		return remote;
	}

	/// <summary>
	/// The tournament's two scenes in build order: the setup (TournamentSetup and its team buttons), then the match, a
	/// CaptureTheFlag client with the TournamentManager (own object), its canvas and the match canvas. Loads the setup.
	/// </summary>
	static void Tournament(Vector3 spawn = default)
	{
		Host.SetBuildOrder("TournamentSetup", "Tournament");
		Host.RegisterScene("TournamentSetup", () =>
		{
			Services();
			var setup = Make<TournamentSetup>();
			setup.SetupText = new GameObject("SetupText");
			setup.RedButton = new GameObject("Red", typeof(Image), typeof(TournamentSetupTeamButton));
			setup.RedButton.GetComponent<TournamentSetupTeamButton>().TeamID = RoomObjectID.Team1;
			setup.BlueButton = new GameObject("Blue");
			setup.SpecButton = new GameObject("Spec");
		});
		Client(RoomType.Tournament, spawn, () =>
		{
			var manager = new GameObject("TournamentManager", typeof(NetworkObject), typeof(TournamentManager)).GetComponent<TournamentManager>();
			manager.TurnamentCanvas = new GameObject("TournamentCanvas", typeof(Canvas)).AddComponent<TournamentCanvas>();
			manager.TurnamentCanvas.RedTeamMessageBox = new GameObject("Red");
			manager.TurnamentCanvas.BlueTeamMessageBox = new GameObject("Blue");
			manager.TurnamentCanvas.SpecTeamMessageBox = new GameObject("Spec");
			manager.TeamSelectCanvas = Find<TeamSelectCanvas>();
			manager.MatchCanvas = MatchCanvas();
		}, "Tournament");
		Host.LoadScene("TournamentSetup");
	}

	static MatchCanvas MatchCanvas()
	{
		var canvas = Make<MatchCanvas>();
		canvas.TimeText = Make<Text>("Time", canvas.transform);
		canvas.RedText = Make<Text>("Red", canvas.transform);
		canvas.BlueText = Make<Text>("Blue", canvas.transform);
		return canvas;
	}

	// ---- the test's side ----

	static int FreePort()
	{
		using var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		return ((IPEndPoint)socket.Client.LocalEndPoint).Port;
	}

	GameServer Serve(RoomType mode, int port = ConfigPort, int captures = 0)
	{
		var started = new GameServer();
		Assert.True(started.Start(port, mode, 600, captures));
		servers.Add(started);
		return server = server ?? started;
	}

	/// <summary>A peer on the next loopback address, which runs the static method given (its scene).</summary>
	Peer AddPeer(string play, params object[] args)
	{
		var peer = new Peer("127.0.0." + (peers.Count + 2));
		peers.Add(peer);
		peer.Call(play, args);
		return peer;
	}

	/// <summary>Steps this world and the peers' frame by frame, polling the servers, until the condition holds.</summary>
	void Until(Func<bool> condition)
	{
		StepUntil(() =>
		{
			foreach (var s in servers) s.Poll();
			foreach (var peer in peers) peer.Call(nameof(Step));
			return condition();
		}, 20);
	}

	void Run(float seconds)
	{
		int frames = (int)Math.Ceiling(seconds / Host.FrameTime);
		Until(() => frames-- <= 0);
	}

	/// <summary>This player and a peer 10 ahead in one room of the mode (in team rooms they pick mine, Team1 by default, and Team2).</summary>
	Peer Meet(RoomType mode, string extra = null, RoomObjectID mine = RoomObjectID.Team1)
	{
		Client(mode, default, Extra(extra));
		Serve(mode);
		var peer = AddPeer(nameof(PeerClient), (int)mode, 0f, 10f, extra);
		Until(() => Joined() && peer.Get<bool>(nameof(Joined)));
		if (mode != RoomType.DeathMatch)
		{
			Pick((int)mine);
			peer.Call(nameof(Pick), (int)RoomObjectID.Team2);
		}
		// A spectator has no body for the peer to see.
		Until(() => Others() == 1 && peer.Get<int>(nameof(Others)) == (mine == RoomObjectID.SpectatorTeam ? 0 : 1));
		return peer;
	}

	/// <summary>The peer's body here.</summary>
	GameObject Remote()
	{
		return Find<PlayersManager>().Players[1001].PlayerBody.gameObject;
	}

	string Hud()
	{
		return string.Join("|", Object.FindObjectsOfType<HudLogRow>().Select(r => r.Text.text));
	}

	// ---- connect ----

	GameServer Join()
	{
		Client(RoomType.TeamDeathMatch);
		var manager = Find<ServerNetworkManager>();
		bool ready = false;
		manager.OnClientReady += () => ready = true;
		Serve(RoomType.TeamDeathMatch, FreePort());
		Until(Joined);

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
		Join().Stop();
		servers.Clear();
		server = null;
		StepUntil(() => Log.Contains("ReloadOnDisconnect"));
		Host.Step();
		Assert.Equal(-1, Find<ServerNetworkManager>().ClientID);

		var next = Serve(RoomType.TeamDeathMatch, FreePort());
		Until(Joined);
		Assert.Equal(next.ServerID, Find<ServerNetworkManager>().ServerID);
		Assert.Contains("OnBroadcastMessage: 127.0.0.1:" + next.Port, Log);
	}

	[Fact]
	public void ConnectToManyConnectsToTheEndpointsItIsGiven()
	{
		int port = FreePort();
		Serve(RoomType.DeathMatch, port);
		Host.NetworkAddress = "127.0.0.2";
		Serve(RoomType.DeathMatch, port);
		Host.NetworkAddress = "127.0.0.1";
		ConnectToMany many = null;
		Scene(() =>
		{
			many = Make<ConnectToMany>();
			many.Socket = new NetworkSocket();
			many.Addresses = new[] { "127.0.0.1", "127.0.0.2", "127.0.0.3" };
			many.Port = port;
		});
		// Nothing listens on the third: its attempt fails, and throws nothing.
		Until(() => many.Socket.Connections.Count == 2 && Log.Contains("OnDisconnectEvent: 3"));
		Assert.Equal(new[] { "127.0.0.1:" + port, "127.0.0.2:" + port }, many.Socket.Connections.Values.Select(c => c.Address + ":" + c.Port).OrderBy(a => a));
	}

	// ---- rooms, players, shots, matches ----

	[Fact]
	public void JoiningARoomShowsTheOthersBodiesWhichMoveAndLandAsTheyDoAndGoWhenTheyLeave()
	{
		var peer = Meet(RoomType.DeathMatch);
		Assert.Equal(1000, Player.net.UID);
		var body = Remote();
		var move = body.GetComponent<RemotePlayerMove>();
		Assert.Equal((1001, new Vector3(0, 0, 10)), (body.GetComponent<NetworkObject>().UID, body.transform.position));

		peer.Call(nameof(Teleport), 4f, 0f, 10f);
		peer.Call(nameof(PressKey), (int)KeyCode.Space);
		bool flew = false;
		Until(() => (flew |= body.transform.position.y > 0.5f && !move.IsGrounded) && move.IsGrounded && Vector3.Distance(body.transform.position, new Vector3(4, 0, 10)) < 0.1f);

		peer.Dispose();
		Until(() => Find<RemotePlayer>() == null);
		Assert.Empty(Find<PlayersManager>().Players);
		Assert.Contains("OnDisconnectRemote: (1001) " + SystemInfo.deviceModel, Log);
	}

	[Fact]
	public void ALocalShotKillsARemotePlayerWhoseBodyThenHidesAndTheShotsAreDrawnOnTheShootersBodyThere()
	{
		var peer = Meet(RoomType.DeathMatch);
		var body = Remote();
		Player.Camera.DisableInput();
		Host.SetMouseButton(0, true);
		Until(() =>
		{
			Player.Camera.Aim.position = body.transform.position + Vector3.up;
			return !body.activeSelf;
		});
		Host.SetMouseButton(0, false);

		Assert.Equal(0, peer.Get<int>(nameof(Health)));
		Assert.Equal(1, server.Clients[1000].Kills);
		var shots = peer.Get<float[]>(nameof(RemoteShots));
		Assert.Equal(new[] { 0.3f, 1.5f, 0.6f }, shots.Take(3));
		Assert.NotEmpty(shots.Skip(3));
	}

	[Fact]
	public void TheServerEndsADeathMatchEachPlayerShowsItsTextAndBothRespawn()
	{
		var peer = Meet(RoomType.DeathMatch);
		var body = Remote();
		server.MatchEnd = 0;
		Until(() => Result() != "" && peer.Get<string>(nameof(Result)) != "");
		float at = Time.time;
		Assert.Equal("YOU WIN THIS MATCH!!!", Result());
		Assert.Equal("WINNER:\n" + SystemInfo.deviceModel, peer.Get<string>(nameof(Result)));
		Run(1);
		Assert.False(Player.BodyCollider.enabled);
		Assert.False(body.activeSelf);

		Until(() => Player.BodyCollider.enabled && body.activeSelf);
		Assert.True(Time.time - at > 5.4f);
	}

	[Fact]
	public void TeamsArePickedByAimAndClickAndEachTeamIsToldItsResult()
	{
		var peer = Meet(RoomType.TeamDeathMatch);
		Assert.False(Find<TeamSelectCanvas>().GetComponent<Canvas>().enabled);
		Assert.Equal(RoomObjectID.Team1, Player.Team.TeamID);
		Assert.Equal(RoomObjectID.Team2, Remote().GetComponent<TeamPlayer>().TeamID);

		peer.Call(nameof(Die));
		Until(() => server.Scores[RoomObjectID.Team1] == 1);
		server.MatchEnd = 0;
		Until(() => Result() != "" && peer.Get<string>(nameof(Result)) != "");
		Assert.Equal("YOUR TEAM WIN THIS MATCH!!!", Result());
		Assert.Equal("YOUR TEAM FAIL THIS MATCH :(", peer.Get<string>(nameof(Result)));
	}

	[Fact]
	public void ASpectatorIsToldTheResultAndThePlayersBodiesHide()
	{
		Meet(RoomType.TeamDeathMatch, mine: RoomObjectID.SpectatorTeam);
		Assert.Null(Player);
		server.MatchEnd = 0;
		Until(() => Result() != "");
		Assert.Equal("YOUR TEAM FAIL THIS MATCH :(", Result());
		Until(() => !Remote().activeSelf);
	}

	[Fact]
	public void WeaponsSkipOnlyARemotePlayerOfTheSameRealTeam()
	{
		Mission<SP01GameSession>(s => s.AmmoCount = 10);
		Player.Camera.DisableInput();
		var remote = Box("Remote", new Vector3(0, 1, 10), new Vector3(2, 2, 1));
		Host.SetTag(remote.gameObject, "RemotePlayer");
		var team = remote.gameObject.AddComponent<TeamPlayer>();
		var target = remote.gameObject.AddComponent<Target>();
		Wait(0.5f);
		void Shoot(RoomObjectID mine, RoomObjectID theirs)
		{
			Player.Team.TeamID = mine;
			team.TeamID = theirs;
			Host.SetMouseButton(0, true);
			Host.Step();
			Host.SetMouseButton(0, false);
			Wait(0.3f);
		}

		Shoot(RoomObjectID.None, RoomObjectID.None);
		Assert.Single(target.Hits);
		Shoot(RoomObjectID.Team1, RoomObjectID.Team1);
		Assert.Single(target.Hits);
		Shoot(RoomObjectID.Team1, RoomObjectID.Team2);
		Assert.Equal(2, target.Hits.Count);
	}

	// ---- capture the flag, tournament, spectate ----

	static FlagBase Base(RoomObjectID team, float z)
	{
		int n = team - RoomObjectID.Team1;
		var zone = Box("FlagBase" + (n + 1), new Vector3(0, 1, z), new Vector3(4, 2, 4), true);
		zone.gameObject.AddComponent<NetworkObject>().ID = RoomObjectID.FlagBase1 + n;
		var flag = new GameObject("Flag" + (n + 1), typeof(SphereCollider), typeof(AudioSource), typeof(TrailRenderer), typeof(NetworkObject)).AddComponent<Flag>();
		flag.transform.position = new Vector3(0, 3.5f, z);
		flag.GetComponent<SphereCollider>().isTrigger = true;
		flag.GetComponent<NetworkObject>().ID = RoomObjectID.Flag1 + n;
		flag.Trail = flag.GetComponent<TrailRenderer>();
		flag.Sound.Source = flag.GetComponent<AudioSource>();
		flag.FollowOffset = new Vector3(0, 2.5f, 0);
		flag.FollowScale = Vector3.one / 2;
		flag.FollowSpeed = 20;
		var base_ = zone.gameObject.AddComponent<FlagBase>();
		base_.TeamID = team;
		base_.Flag = flag;
		base_.FlagFX = "FlagFX";
		base_.BaseParticles = Make<ParticleSystem>("Particles", zone.transform);
		return base_;
	}

	[Fact]
	public void CaptureTheFlagTakeCarryDropRetakeAndBringHomeScoresAndTheMatchEnds()
	{
		Pooled("FlagFX");
		Sound("enemy_PatrolMech_ShootMissile");
		Sound("enemy_FlyingBuzzer_ElectricRecharge_old1");
		Serve(RoomType.CaptureTheFlag);
		TeamScoreCanvas score = null;
		Client(RoomType.CaptureTheFlag, default, () =>
		{
			Base(RoomObjectID.Team1, -30);
			Base(RoomObjectID.Team2, 30);
			MatchCanvas();
			score = Make<TeamScoreCanvas>();
			score.TeamID = RoomObjectID.Team1;
			score.Text = Make<Text>("Text", score.transform);
		});
		Until(Joined);
		Pick((int)RoomObjectID.Team1);
		Until(() => Player != null);
		var flag = Object.FindObjectsOfType<Flag>().Single(f => f.name == "Flag2");

		Player.transform.position = new Vector3(0, 0, 30);
		Until(() => flag.FollowPlayer == Player.transform);
		Player.transform.position = new Vector3(5, 0, 5);
		Run(0.5f);
		Assert.Equal(TheFlagState.Moving, flag.State);
		Assert.True(Vector3.Distance(new Vector3(5, 2.5f, 5), flag.transform.position) < 0.01f);

		Player.Health.ApplyHit(0, HitSourceType.EnvironmentLaser, Vector3.zero, Vector3.zero, Vector3.zero, 10);
		Assert.Equal((TheFlagState.Droped, new Vector3(5, 1, 5)), (flag.State, flag.transform.position));
		Run(4);
		Player.transform.position = new Vector3(5, 0, 5);
		Until(() => flag.FollowPlayer == Player.transform);

		Player.transform.position = new Vector3(0, 0, -30);
		Until(() => score.Text.text == "01");
		Assert.Equal("01", Find<MatchCanvas>().RedText.text);
		Assert.Equal((TheFlagState.Wait, new Vector3(0, 3.5f, 30)), (flag.State, flag.transform.position));
		Assert.Equal(1, server.Scores[RoomObjectID.Team1]);

		server.MatchEnd = 0;
		Until(() => Result() == "YOUR TEAM WIN THIS MATCH!!!");
	}

	[Fact]
	public void TheTournamentTeamIsKeptTheMatchJoinsItAndTheServersClockRunsTheCountdown()
	{
		Serve(RoomType.Tournament);
		Tournament();
		Run(3.1f);
		Find<TournamentSetupTeamButton>().Click();
		Assert.Equal(21, PlayerPrefs.GetInt("TournamentSetup.Team"));
		Until(() => Application.loadedLevelName == "Tournament" && Player != null);
		Assert.Equal(RoomObjectID.Team1, Player.Team.TeamID);
		var canvas = Find<TournamentCanvas>();
		Assert.Equal((false, true, false), (canvas.canvas.enabled, canvas.RedTeamMessageBox.activeSelf, canvas.BlueTeamMessageBox.activeSelf));

		var time = Find<MatchCanvas>().TimeText;
		Until(() => time.text == "9:58");
		server.SetMatchTime(100);
		Until(() => time.text == "1:39");
		Until(() => time.text == "1:38");
		server.MatchEnd = 0;
		Until(() => Result() == "YOUR TEAM WIN THIS MATCH!!!");
		string shown = time.text;
		Run(2);
		Assert.Equal(shown, time.text);
	}

	[Fact]
	public void ASpectatorsCameraGoesFromPlayerToPlayerWithClickAndLeavesWithBack()
	{
		Serve(RoomType.Tournament);
		PlayerPrefs.SetInt("TournamentSetup.Team", (int)RoomObjectID.SpectatorTeam);
		Tournament();
		var red = AddPeer(nameof(PeerTournament), (int)RoomObjectID.Team1, -10f, 10f);
		var blue = AddPeer(nameof(PeerTournament), (int)RoomObjectID.Team2, 10f, 10f);
		Until(() => Find<PlayersManager>() != null && Others() == 2);
		var spectate = Find<SpectateManager>();
		var camera = Find<PlayerCamera>().transform;
		Assert.True(spectate.enabled);
		Assert.Null(Player);

		int Watched()
		{
			var watched = Object.FindObjectsOfType<AlignSpectatorCamera>().Single(a => a.enabled).transform;
			Until(() => Vector3.Distance(camera.position, watched.position + new Vector3(0, 2, -4)) < 0.1f);
			return watched.GetComponent<NetworkObject>().UID;
		}
		var first = Watched();
		Press(KeyCode.Mouse0);
		Assert.NotEqual(first, Watched());
		Press(KeyCode.Mouse0);
		Assert.Equal(first, Watched());

		Press(KeyCode.Escape);
		Assert.False(spectate.enabled);
		Assert.DoesNotContain(Object.FindObjectsOfType<AlignSpectatorCamera>(), a => a.enabled);
		Assert.True(Find<PlayerCamera>().Aim.gameObject.activeSelf);

		// The players gone, the server stops the match where it is.
		red.Dispose();
		blue.Dispose();
		var canvas = Find<MatchCanvas>();
		Until(() => Others() == 0 && Get<Coroutine>(canvas, "time_coroutine") == null);
		string shown = canvas.TimeText.text;
		Run(2);
		Assert.Equal(shown, canvas.TimeText.text);
	}

	// ---- pickups, pause, device health, LAN games ----

	/// <summary>An ammo spawner (respawn after 5 s), the play area's bounds, the HUD log, and point drops on the session object.</summary>
	static void Pickups()
	{
		var spawner = new GameObject("AmmoSpawner", typeof(NetworkObject)).AddComponent<NetworkAmmoSpawner>();
		spawner.GetComponent<NetworkObject>().ID = RoomObjectID.Ammo1;
		spawner.transform.position = new Vector3(5, 0, 0);
		spawner.Timeout = 5;
		Box("BoundingArea", new Vector3(0, -20, 0), new Vector3(100, 10, 100)).gameObject.AddComponent<BoundingArea>();
		Find<PlayersManager>().gameObject.AddComponent<PointPickupManager>();
		var hud = Make<HudLogCanvas>();
		hud.HudLogRowPrefab = Host.Prefab("Row", typeof(RectTransform), typeof(Image), typeof(HudLogRow)).GetComponent<HudLogRow>();
		hud.HudLogRowPrefab.Text = Make<Text>("Text", hud.HudLogRowPrefab.transform);
	}

	[Fact]
	public void NetworkPickupsAreTheServersAmmoToTheOneWhoAsksFirstAndPointsDroppedOnDeath()
	{
		var peer = Meet(RoomType.DeathMatch, nameof(Pickups));
		var ammo = Find<NetworkAmmoPickup>();
		Assert.Equal((100000, new Vector3(5, 1, 0)), (ammo.net.UID, ammo.transform.position));

		// Out of the play area it is reset, which the server answers with a new one at its spawner.
		ammo.transform.position = new Vector3(0, -20, 0);
		Until(() => Find<NetworkAmmoPickup>()?.net.UID == 100001);
		Assert.Equal(new Vector3(5, 1, 0), Find<NetworkAmmoPickup>().transform.position);
		Until(() => peer.Get<int>(nameof(AmmoPickups)) == 1);

		Player.transform.position = new Vector3(5, 0, 0);
		Until(() => Hud().Contains("AMMO: +30"));
		Assert.Equal(50, Player.Shoot.AmmoCount);
		Until(() => peer.Get<int>(nameof(AmmoPickups)) == 0);
		Assert.Equal(20, peer.Get<int>(nameof(Ammo)));

		peer.Call(nameof(Die));
		Until(() => Find<NetworkPointPickup>() != null && peer.Get<int>(nameof(Points)) == 1);
		Assert.Equal(new Vector3(0, 1, 10), Find<NetworkPointPickup>().transform.position);
		Player.transform.position = new Vector3(0, 0, 10);
		Until(() => Hud().Contains("SCORE: 1/1"));
		Until(() => peer.Get<int>(nameof(Points)) == 0);

		// The respawned pickup tops up only: a gun that holds more keeps what it holds.
		Player.Shoot.SetAmmo(90);
		Until(() => Find<NetworkAmmoPickup>() != null);
		Player.transform.position = new Vector3(5, 0, 0);
		Until(() => Hud().Contains("AMMO: +0"));
		Assert.Equal(90, Player.Shoot.AmmoCount);
	}

	[Fact]
	public void MultiplayerPauseTurnsOffTheCameraShootingAndMovingButNotTheTime()
	{
		Serve(RoomType.DeathMatch);
		GameObject buttons = null;
		Client(RoomType.DeathMatch, default, () =>
		{
			var spawn = Host.Prefab("MenuCameraSpawn", typeof(CameraSpawn)).GetComponent<CameraSpawn>();
			spawn.Type = CameraSpawn.CameraType.Standart;
			var menu = new GameObject("PauseMenu", typeof(AlignMenuCamera)).AddComponent<MultiplayerPauseMenu>();
			menu.CameraSpawnPrefab = spawn;
			buttons = Child(menu.gameObject, "Buttons", Vector3.zero);
		});
		Assert.Null(Player);
		Press(KeyCode.P);
		Assert.False(buttons.activeSelf);
		Until(() => Player != null);
		Run(0.5f);

		Press(KeyCode.P);
		Assert.Equal((false, false, 1f), (Player.Camera.gameObject.activeSelf, Player.Shoot.enabled, Time.timeScale));
		Assert.True(buttons.activeSelf);
		Host.SetKey(KeyCode.W, true);
		Run(0.5f);
		Host.SetKey(KeyCode.W, false);
		Assert.Equal(0, Player.transform.position.z, 2);

		Press(KeyCode.P);
		Assert.True(Player.Camera.gameObject.activeSelf);
		Assert.False(Player.Shoot.enabled);
		Run(0.2f);
		Assert.True(Player.Shoot.enabled);
	}

	[Fact]
	public void OnAndroidTheHealthMonitorSendsDeviceHealthEveryFiveSeconds()
	{
		Host.Platform = RuntimePlatform.Android;
		Serve(RoomType.DeathMatch);
		Client(RoomType.DeathMatch, default, () => Find<PlayersManager>().gameObject.AddComponent<HealthMonitor>());
		var client = server.Clients;
		Until(() => Time.time > 4.9f);
		Assert.Equal(0, client[1000].HealthReports);
		Until(() => client[1000].HealthReports == 1);
		Until(() => Time.time > 9.9f);
		Assert.Equal(1, client[1000].HealthReports);
		Until(() => client[1000].HealthReports == 2);
		Assert.Equal(Environment.MachineName, client[1000].Serial);
	}

	[Fact]
	public void AServersBroadcastAddsAGameToTheLanListWhichGoesWithTheServer()
	{
		var prefab = Host.Prefab("GameButton", typeof(Image), typeof(StartGameButton));
		prefab.GetComponent<StartGameButton>().Level = "Multiplayer";
		GameDiscovery discovery = null;
		OpenGamesList list = null;
		Scene(() =>
		{
			discovery = Make<GameDiscovery>();
			discovery.Timeout = 2;
			list = Make<OpenGamesList>();
			list.ButtonPrefab = prefab;
		});
		var heard = new List<byte[]>();
		discovery.Socket.OnBroadcast += (ip, port, message) => heard.Add(message);
		// On an address of its own, apart from any other server on this machine.
		Host.NetworkAddress = "127.0.0.3";
		Serve(RoomType.CaptureTheFlag, FreePort());
		Until(() => list.GetComponentsInChildren<StartGameButton>().Any(b => b.name == "CaptureTheFlag"));
		Assert.Equal("CaptureTheFlag", discovery.OpenGames["127.0.0.3"].Name);
		var name = new UnityEngine.Networking.NetworkWriter();
		name.Write("CaptureTheFlag");
		Assert.Equal(name.ToArray(), heard.Last());

		server.Stop();
		Host.Run(3, true);
		Assert.DoesNotContain(list.GetComponentsInChildren<StartGameButton>(), b => b.name == "CaptureTheFlag");
		Assert.DoesNotContain("127.0.0.3", discovery.OpenGames.Keys);
		Assert.Contains("[OpenGamesList] GameRemoved: CaptureTheFlag (127.0.0.3)", Log);
	}
}
