// Stand-in for the game's multiplayer server (not in this repo): one room of one game mode on the engine stand-in's NetworkTransport, built to shared/protocol.md.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Oblerio;
using UnityEngine;
using UnityEngine.Networking;
using Type = Oblerio.NetworkMessageType;

/// <summary>
/// Answers the handshake and JoinRoom, introduces the players to each other, relays what the clients only relay, runs
/// the match of its mode (timer, team scores, CTF captures, the tournament clock) and the pickups. Poll it often.
/// </summary>
public class GameServer
{
	public class Client
	{
		public int Id;
		/// <summary>The transport's connection id; 0 once gone (the record is kept so a reconnect gets its id back).</summary>
		public int Connection;
		public string Name;
		public bool InRoom, Spawned;
		/// <summary>The uid of the client's session object, which JoinRoom, PlayerSpawn and the results are sent to.</summary>
		public int Session;
		public RoomObjectID Team;
		public Vector3 Position;
		public float Yaw;
		public bool Grounded;
		public int Kills, Deaths, Points, LastHitter;
		/// <summary>The last DeviceHealth report: the device's serial and battery percentage, and how many came.</summary>
		public string Serial;
		public float Battery;
		public int HealthReports;
		/// <summary>Ids of the players this client was sent a PlayerSpawn for (and no DisconnectRemote since).</summary>
		public readonly HashSet<int> Known = new HashSet<int>();
	}

	class Spawner
	{
		public int Uid, Item;
		public float Timeout;
		public Vector3 Position, Rotation;
	}

	class Flag
	{
		public int Base, Uid, Carrier;
		public TheFlagState State;
		public Vector3 Position;
	}

	public const int BroadcastPort = 11000;
	/// <summary>The clients' GameSession.RebootTimeout: after a result they respawn this much later.</summary>
	public const float RebootSeconds = 5;
	public const int RoomId = 1;

	public int Port { get; private set; }
	public RoomType Mode { get; private set; }
	public float MatchSeconds { get; private set; }
	public int CaptureLimit { get; private set; }
	public long ServerID { get; private set; }
	/// <summary>Every client that did the handshake, by id.</summary>
	public readonly Dictionary<int, Client> Clients = new Dictionary<int, Client>();
	public readonly Dictionary<RoomObjectID, int> Scores = new Dictionary<RoomObjectID, int> { { RoomObjectID.Team1, 0 }, { RoomObjectID.Team2, 0 } };
	/// <summary>Server time the running match ends at; negative while none runs.</summary>
	public float MatchEnd = -1;
	public float Now { get { return (float)clock.Elapsed.TotalSeconds; } }

	int host = -1, reliable, unreliable, next_client = 1000, next_item = 100000;
	float quiet_until;
	readonly Dictionary<int, Client> connections = new Dictionary<int, Client>();
	readonly Dictionary<int, Spawner> spawners = new Dictionary<int, Spawner>();
	readonly Dictionary<int, int> items = new Dictionary<int, int>();
	readonly Dictionary<int, Flag> flags = new Dictionary<int, Flag>();
	readonly List<KeyValuePair<float, Action>> later = new List<KeyValuePair<float, Action>>();
	readonly byte[] buffer = new byte[2048];
	readonly Stopwatch clock = new Stopwatch();

	bool Teams { get { return Mode != RoomType.DeathMatch; } }
	bool Captures { get { return Mode == RoomType.CaptureTheFlag || Mode == RoomType.Tournament; } }

	public bool Start(int port, RoomType mode, float match_seconds, int capture_limit)
	{
		Port = port;
		Mode = mode;
		MatchSeconds = match_seconds;
		CaptureLimit = capture_limit;
		ServerID = DateTime.UtcNow.Ticks;
		NetworkTransport.Init();
		// The client's channel layout: 0 reliable, 1 unreliable.
		var config = new ConnectionConfig();
		reliable = config.AddChannel(QosType.Reliable);
		unreliable = config.AddChannel(QosType.Unreliable);
		host = NetworkTransport.AddHost(new HostTopology(config, 32), port);
		if (host < 0)
			return false;
		clock.Start();
		// The clients listen with key 1, version 7, subversion 7 and connect to the sender; the payload, the room's name
		// as a string, is what a LAN games list shows.
		byte error;
		var writer = new NetworkWriter();
		writer.Write(mode.ToString());
		byte[] name = writer.ToArray();
		NetworkTransport.StartBroadcastDiscovery(host, BroadcastPort, 1, 7, 7, name, name.Length, 1000, out error);
		Print("listening on " + Host.NetworkAddress + ":" + port + ", " + mode + ", " + match_seconds + " s" + (Captures ? ", " + capture_limit + " captures" : ""));
		return true;
	}

	/// <summary>Drops every connection, stops its broadcast and frees its port.</summary>
	public void Stop()
	{
		byte error;
		foreach (int connection in connections.Keys.ToList())
			NetworkTransport.Disconnect(host, connection, out error);
		NetworkTransport.RemoveHost(host);
		host = -1;
	}

	public void Poll()
	{
		if (host < 0)
			return;
		NetworkEventType type;
		do
		{
			int connection, channel, size;
			byte error;
			type = NetworkTransport.ReceiveFromHost(host, out connection, out channel, buffer, buffer.Length, out size, out error);
			switch (type)
			{
				case NetworkEventType.ConnectEvent: connections[connection] = null; break;
				case NetworkEventType.DataEvent: if (error == 0 && size > 0) Receive(connection, channel, buffer.Take(size).ToArray()); break;
				case NetworkEventType.DisconnectEvent: Leave(connection); break;
			}
		}
		while (type != NetworkEventType.Nothing);

		float now = Now;
		var due = later.Where(job => job.Key <= now).ToList();
		later.RemoveAll(job => job.Key <= now);
		foreach (var job in due)
			job.Value();
		if (MatchEnd >= 0 && now >= MatchEnd)
			Result(Winner());
	}

	void Receive(int connection, int channel, byte[] data)
	{
		var reader = new TpsNetworkReader(data);
		Type type = reader.ReadMessageType();
		Client c;
		try
		{
			if (!connections.TryGetValue(connection, out c))
				return;
			if (type == Type.ClientInfo)
			{
				if (c == null)
					Hello(connection, reader);
				return;
			}
			if (c == null)
				return;
			int uid = reader.ReadInt32();
			switch (type)
			{
				case Type.JoinRoom: Join(c, uid, reader); return;
				case Type.PlayerSpawn: Spawn(c, reader); return;
				case Type.RegisterSpawner: Register(c, uid, reader); return;
				case Type.SpawnObject: Drop(c, uid, reader); return;
				case Type.PickupRequest: Request(c, uid, reader.ReadInt32()); return;
				case Type.PickupReset: Reset(uid, reader.ReadInt32()); return;
				case Type.DeviceHealth:
					c.Serial = reader.ReadString();
					c.Battery = reader.ReadSingle();
					c.HealthReports++;
					return;
			}
			if (!c.InRoom)
				return;
			// The rest is relayed, cut back to its real length (AsArray senders pad it), after a look at what it says.
			int length = 5;
			switch (type)
			{
				case Type.PlayerPosition: c.Position = reader.ReadVector3(); c.Yaw = reader.ReadSingle(); length = 21; break;
				case Type.PlayerGrounded: c.Grounded = reader.ReadBoolean(); length = 6; break;
				case Type.PlayerRespawn: c.Position = reader.ReadVector3(); length = 17; break;
				case Type.PlayerDead: Dead(c); length = 21; break;
				case Type.ApplyHit: if (Clients.ContainsKey(uid)) Clients[uid].LastHitter = c.Id; length = 53; break;
				case Type.ShootAssaultRifle: case Type.ShootHeavyRifle: length = 41; break;
				case Type.ShootShootgun: reader.ReadVector3(); length = 21 + 24 * reader.ReadInt32(); break;
				case Type.ShootAssaultRifleEmpty: case Type.ShootHeavyRifleEmpty: case Type.ShootShootgunEmpty: break;
				case Type.FlagDroped: Dropped(uid, reader.ReadInt32(), reader.ReadVector3()); length = 21; break;
				case Type.FlagDelivered: length = 9; break;
				default: Print("not handled: " + type + " from " + c.Id); return;
			}
			byte[] message = data.Take(Math.Clamp(length, 5, data.Length)).ToArray();
			foreach (var m in Members().Where(m => m != c))
				Send(m, channel, message);
			if (type == Type.FlagDelivered)
				Delivered(c, reader.ReadInt32());
		}
		catch (IndexOutOfRangeException)
		{
			Print("short message: " + type);
		}
	}

	void Hello(int connection, TpsNetworkReader reader)
	{
		reader.ReadString();
		string model = reader.ReadString();
		int id = reader.ReadInt32();
		long server_id = reader.ReadInt64();
		Client c;
		// A client back from a drop gets its id again; any other gets a new one (one with another server's ids reloads).
		if (server_id != ServerID || !Clients.TryGetValue(id, out c) || c.Connection != 0)
			Clients[id = next_client++] = c = new Client { Id = id };
		c.Connection = connection;
		c.Name = model;
		connections[connection] = c;
		// ClientInfo carries no uid: [type][client id][server id].
		ToClient(c, Type.ClientInfo, c.Id, w => w.Write(ServerID));
		Print("client " + c.Id + " (" + model + ")");
	}

	void Join(Client c, int session, TpsNetworkReader reader)
	{
		RoomType type = reader.ReadRoomType();
		if (type != Mode)
		{
			// The client has no answer for a refusal: IncompatibleClient has no handler, so the link is dropped.
			Print("client " + c.Id + " asks for a " + type + " room, this server plays " + Mode);
			byte error;
			NetworkTransport.Disconnect(host, c.Connection, out error);
			return;
		}
		c.InRoom = true;
		c.Session = session;
		ToClient(c, Type.JoinRoom, session, w => w.Write(RoomId));
		if (MatchEnd < 0)
			MatchEnd = Now + MatchSeconds;
		// The players already here, and this one to them if it comes back with its body.
		foreach (var m in Members().Where(m => m != c).ToList())
		{
			Quiet(() => Introduce(c, m));
			Quiet(() => Introduce(m, c));
		}
		foreach (int gone in c.Known.Where(id => !Clients[id].InRoom || Clients[id].Connection == 0).ToList())
			Quiet(() => Forget(c, Clients[gone]));
		if (Captures)
		{
			foreach (var team in Scores.Keys)
				ToClient(c, Type.ScoresUpdate, session, w => { w.Write(team); w.Write(Scores[team]); });
			foreach (var f in flags.Values.Where(f => f.State != TheFlagState.Base))
				ToClient(c, Type.FlagState, f.Base, w =>
				{
					w.Write(f.Uid);
					w.Write((byte)f.State);
					if (f.State == TheFlagState.Droped) w.Write(f.Position); else w.Write(f.Carrier);
				});
		}
		if (Mode == RoomType.Tournament)
		{
			// Everyone's clock is set to the server's; the newcomer starts its match (and joins its team) a moment later.
			foreach (var m in Members().Where(m => m != c))
				Clock(m, Type.AddMatchTime);
			At(Now + 0.5f, () => { if (MatchEnd >= 0) Clock(c, Type.StartMatch); });
		}
		Print("client " + c.Id + " joined room " + RoomId);
	}

	void Spawn(Client c, TpsNetworkReader reader)
	{
		reader.ReadInt32();
		c.Position = reader.ReadVector3();
		RoomObjectID team = reader.ReadRoomObjectID();
		// A body that changed team is dropped by the others first; the new one comes after its removal is done.
		bool moved = c.Spawned && team != c.Team;
		var others = Members().Where(m => m != c).ToList();
		if (moved)
			foreach (var m in others)
				Quiet(() => Forget(m, c));
		c.Spawned = true;
		c.Team = team;
		foreach (var m in others)
			Quiet(() => Introduce(m, c), moved ? 0.1f : 0);
	}

	void Introduce(Client to, Client who)
	{
		if (to.Connection == 0 || who.Connection == 0 || !who.Spawned || !to.Known.Add(who.Id))
			return;
		ToClient(to, Type.PlayerSpawn, to.Session, w =>
		{
			w.Write(who.Id);
			w.Write(who.Name);
			w.Write(who.Id);
			w.Write(who.Position);
			w.Write(who.Yaw);
			w.Write(who.Grounded);
			w.Write(who.Team);
		});
	}

	void Forget(Client to, Client who)
	{
		if (to.Known.Remove(who.Id))
			ToClient(to, Type.DisconnectRemote, to.Session, w => w.Write(who.Id));
	}

	void Leave(int connection)
	{
		Client c;
		connections.TryGetValue(connection, out c);
		connections.Remove(connection);
		if (c == null || c.Connection != connection)
			return;
		c.Connection = 0;
		Print("client " + c.Id + " left");
		if (!c.InRoom)
			return;
		foreach (var m in Members())
			Quiet(() => Forget(m, c));
		foreach (var f in flags.Values.Where(f => f.State == TheFlagState.Moving && f.Carrier == c.Id))
			Return(f);
		if (!Members().Any())
		{
			MatchEnd = -1;
			flags.Clear();
		}
		else if (Mode == RoomType.Tournament && MatchEnd >= 0 && !Members().Any(m => m.Spawned))
			StopMatch();
	}

	/// <summary>A tournament's clock, as its organiser sets it: the match stops where it is (only spectators left, say).</summary>
	public void StopMatch()
	{
		foreach (var m in Members())
			Clock(m, Type.StopMatch);
		MatchEnd = -1;
	}

	/// <summary>The running tournament match ends this many seconds from now; the clients' clocks are set to it.</summary>
	public void SetMatchTime(float seconds)
	{
		MatchEnd = Now + seconds;
		foreach (var m in Members())
			Clock(m, Type.AddMatchTime);
	}

	void Dead(Client c)
	{
		c.Deaths++;
		if (c.LastHitter != c.Id && Clients.ContainsKey(c.LastHitter))
			Clients[c.LastHitter].Kills++;
		c.LastHitter = 0;
		// In TeamDeathMatch every death scores for the other team.
		if (Mode == RoomType.TeamDeathMatch && Scores.ContainsKey(c.Team))
			Scores[c.Team == RoomObjectID.Team1 ? RoomObjectID.Team2 : RoomObjectID.Team1]++;
	}

	/// <summary>The winner: a player's id in DeathMatch, else a team (RoomObjectID); 0 for a draw or an empty field.</summary>
	int Winner()
	{
		var field = Members().Where(m => m.Spawned).ToList();
		if (!Teams)
			return field.OrderByDescending(m => m.Kills).ThenBy(m => m.Deaths).ThenBy(m => m.Id).Select(m => m.Id).FirstOrDefault();
		var teams = field.Select(m => m.Team).Where(Scores.ContainsKey).Distinct().OrderByDescending(t => Scores[t]).ToList();
		return teams.Count == 0 || teams.Count > 1 && Scores[teams[0]] == Scores[teams[1]] ? 0 : (int)teams[0];
	}

	void Result(int winner)
	{
		var members = Members().ToList();
		foreach (var m in members)
		{
			if (winner != 0 && (Teams ? m.Spawned && (int)m.Team == winner : m.Id == winner))
				ToClient(m, Type.GameSessionWin, m.Session);
			else if (Teams)
				ToClient(m, Type.GameSessionFail, m.Session, w => w.Write(winner == 0 ? "DRAW" : ((RoomObjectID)winner).ToString()));
			else
				ToClient(m, Type.GameSessionFail, m.Session, w => w.Write(winner));
		}
		Print("match over, winner " + (Teams ? ((RoomObjectID)winner).ToString() : winner.ToString()));
		// The clients hide every remote body one by one (0.1 s apart) and must not be sent a spawn or a removal meanwhile.
		quiet_until = Now + 0.1f * members.Count + 0.5f;
		foreach (var c in Clients.Values)
			c.Kills = c.Deaths = 0;
		foreach (var team in Scores.Keys.ToList())
		{
			Scores[team] = 0;
			if (Captures)
				foreach (var m in members)
					ToClient(m, Type.ScoresUpdate, m.Session, w => { w.Write(team); w.Write(Scores[team]); });
		}
		// The clients put their flags back on a result.
		flags.Clear();
		if (Mode != RoomType.Tournament)
		{
			MatchEnd = Now + RebootSeconds + MatchSeconds;
			return;
		}
		// A tournament client never respawns (RebootTimeout is endless): it plays one match per scene load, so the room is
		// dropped and the clients reload and join the next match.
		MatchEnd = -1;
		At(Now + RebootSeconds, () =>
		{
			byte error;
			foreach (var m in Members().ToList())
				NetworkTransport.Disconnect(host, m.Connection, out error);
		});
	}

	void Clock(Client c, Type type)
	{
		// TournamentManager's uid is scene data: the candidates are the session, GameSession and the unset uid.
		float remaining = Math.Max(0, MatchEnd - Now);
		foreach (int uid in new[] { c.Session, (int)RoomObjectID.GameSession, -1 }.Distinct())
			ToClient(c, type, uid, w => w.Write(remaining));
	}

	// ---- pickups: ammo spawners, point drops and flags ----

	void Register(Client c, int uid, TpsNetworkReader reader)
	{
		Spawner s;
		if (!spawners.TryGetValue(uid, out s))
			spawners[uid] = s = new Spawner { Uid = uid };
		reader.ReadSpawnedType();
		s.Timeout = reader.ReadSingle();
		s.Position = reader.ReadVector3();
		s.Rotation = reader.ReadVector3();
		if (s.Item > 0)
			SpawnTo(c, s);
		else if (s.Item == 0)
			Respawn(s);
	}

	void Respawn(Spawner s)
	{
		items.Remove(s.Item);
		s.Item = next_item++;
		items[s.Item] = s.Uid;
		foreach (var m in Members())
			SpawnTo(m, s);
	}

	void SpawnTo(Client c, Spawner s)
	{
		ToClient(c, Type.SpawnObject, s.Uid, w => { w.Write(s.Item); w.Write(s.Position); w.Write(s.Rotation); });
	}

	void Reset(int uid, int item)
	{
		Spawner s;
		if (spawners.TryGetValue(uid, out s) && s.Item == item)
			Respawn(s);
	}

	void Drop(Client c, int uid, TpsNetworkReader reader)
	{
		reader.ReadInt32();
		RoomObjectType type = reader.ReadSpawnedType();
		int local = reader.ReadInt32();
		Vector3 position = reader.ReadVector3();
		int item = next_item++;
		items[item] = uid;
		// The sender drops its own copy (kept under its local uid) and gets the item under the server's uid, as all do.
		ToClient(c, Type.PickupReject, uid, w => w.Write(local));
		foreach (var m in Members())
			ToClient(m, Type.SpawnObject, uid, w => { w.Write(type); w.Write(item); w.Write(position); });
	}

	void Request(Client c, int uid, int item)
	{
		int owner;
		if (items.TryGetValue(item, out owner) && owner == uid)
		{
			items.Remove(item);
			Spawner s;
			if (spawners.TryGetValue(uid, out s))
			{
				ToClient(c, Type.PickupCommit, uid, w => w.Write(item));
				s.Item = -1;
				At(Now + s.Timeout, () => Respawn(s));
			}
			else
			{
				c.Points++;
				ToClient(c, Type.PickupCommit, uid, w => { w.Write(item); w.Write(1); w.Write(c.Points); });
			}
			foreach (var m in Members().Where(m => m != c))
				ToClient(m, Type.PickupReject, uid, w => w.Write(item));
		}
		else if (Captures && uid >= (int)RoomObjectID.FlagBase1 && uid <= (int)RoomObjectID.FlagBase4)
			FlagRequest(c, uid, item);
		else
			ToClient(c, Type.PickupReject, uid, w => w.Write(item));
	}

	Flag FlagOf(int base_uid, int flag_uid)
	{
		Flag f;
		if (!flags.TryGetValue(base_uid, out f))
			flags[base_uid] = f = new Flag { Base = base_uid, Uid = flag_uid, State = TheFlagState.Base };
		return f;
	}

	void FlagRequest(Client c, int base_uid, int flag_uid)
	{
		// By the scenes' naming, FlagBaseN holds FlagN of TeamN.
		Flag f = FlagOf(base_uid, flag_uid);
		RoomObjectID team = RoomObjectID.Team1 + (base_uid - (int)RoomObjectID.FlagBase1);
		if (f.State == TheFlagState.Moving)
			ToClient(c, Type.PickupReject, base_uid, w => w.Write(f.Carrier));
		else if (team != c.Team)
		{
			f.State = TheFlagState.Moving;
			f.Carrier = c.Id;
			ToClient(c, Type.PickupCommit, base_uid, w => w.Write(f.Uid));
			foreach (var m in Members().Where(m => m != c))
				ToClient(m, Type.PickupReject, base_uid, w => w.Write(c.Id));
		}
		else if (f.State == TheFlagState.Droped)
			Return(f);
	}

	void Return(Flag f)
	{
		f.State = TheFlagState.Base;
		f.Carrier = 0;
		foreach (var m in Members())
			ToClient(m, Type.FlagReturned, f.Base, w => w.Write(f.Uid));
	}

	void Dropped(int base_uid, int flag_uid, Vector3 position)
	{
		Flag f = FlagOf(base_uid, flag_uid);
		f.State = TheFlagState.Droped;
		f.Carrier = 0;
		f.Position = position;
	}

	void Delivered(Client c, int flag_uid)
	{
		foreach (var f in flags.Values.Where(f => f.Uid == flag_uid || f.Carrier == c.Id))
		{
			f.State = TheFlagState.Base;
			f.Carrier = 0;
		}
		if (!Captures || !Scores.ContainsKey(c.Team))
			return;
		int score = ++Scores[c.Team];
		foreach (var m in Members())
			ToClient(m, Type.ScoresUpdate, m.Session, w => { w.Write(c.Team); w.Write(score); });
		if (CaptureLimit > 0 && score >= CaptureLimit)
			Result((int)c.Team);
	}

	// ---- sending ----

	IEnumerable<Client> Members()
	{
		return Clients.Values.Where(c => c.Connection != 0 && c.InRoom);
	}

	void At(float time, Action job)
	{
		later.Add(new KeyValuePair<float, Action>(time, job));
	}

	/// <summary>Spawns and removals wait out the clients' hiding of the bodies after a result.</summary>
	void Quiet(Action job, float delay = 0)
	{
		At(Math.Max(Now + delay, quiet_until), job);
	}

	void ToClient(Client c, Type type, int uid, Action<TpsNetworkWriter> write = null)
	{
		var w = new TpsNetworkWriter();
		w.Write(type);
		w.Write(uid);
		if (write != null)
			write(w);
		Send(c, reliable, w.ToArray());
	}

	void Send(Client c, int channel, byte[] data)
	{
		byte error;
		if (c.Connection != 0)
			NetworkTransport.Send(host, c.Connection, channel, data, data.Length, out error);
	}

	static void Print(string text)
	{
		Console.WriteLine("[GameServer] " + text);
	}
}
