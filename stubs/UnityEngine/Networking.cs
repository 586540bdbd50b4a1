// Stand-in for Unity's UNET low-level API (UnityEngine.Networking): NetworkTransport over UDP on loopback only, NetworkWriter/NetworkReader in UNET's byte layout.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Types
{
	// Ids of the relay/matchmaking service; direct connections always report the invalid value.
	public enum NetworkID : ulong
	{
	}

	public enum NodeID : ushort
	{
	}
}

namespace UnityEngine.Networking
{
	public enum QosType
	{
		Unreliable = 0,
		Reliable = 3,
		AllCostDelivery = 8,
	}

	public enum NetworkEventType
	{
		DataEvent = 0,
		ConnectEvent = 1,
		DisconnectEvent = 2,
		Nothing = 3,
		BroadcastEvent = 4,
	}

	public enum NetworkError
	{
		Ok = 0,
		WrongHost = 1,
		WrongConnection = 2,
		WrongChannel = 3,
		NoResources = 4,
		Timeout = 6,
		MessageToLong = 7,
		WrongOperation = 8,
		DNSFailure = 11,
	}

	public class ConnectionConfig
	{
		internal readonly List<QosType> Channels = new List<QosType>();

		public ConnectionConfig()
		{
		}

		// Kept for the caller; loss is not measured on loopback, so it changes nothing.
		public byte NetworkDropThreshold { get; set; } = 5;

		public byte AddChannel(QosType value)
		{
			if (Channels.Count >= byte.MaxValue)
				throw new InvalidOperationException("ConnectionConfig: too many channels");
			Channels.Add(value);
			return (byte)(Channels.Count - 1);
		}
	}

	public class HostTopology
	{
		internal readonly ConnectionConfig Config;
		internal readonly int MaxConnections;

		public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
		{
			if (defaultConfig == null)
				throw new ArgumentNullException(nameof(defaultConfig));
			if (maxDefaultConnections <= 0)
				throw new ArgumentOutOfRangeException(nameof(maxDefaultConnections));
			Config = defaultConfig;
			MaxConnections = maxDefaultConnections;
		}
	}

	// Every host is a UDP socket bound to a loopback address. One background thread receives the
	// datagrams of all hosts and does the timed work (handshake resends, keep-alives, time-outs,
	// broadcasts); the game only sees the results as events queued for ReceiveFromHost. All state
	// is guarded by one lock.
	public static class NetworkTransport
	{
		// Timing in milliseconds of wall clock; internal so tests can shorten them.
		internal static int DisconnectTimeoutMs = 5000;
		internal static int KeepAliveIntervalMs = 1000;
		internal static int ConnectTimeoutMs = 3000;
		internal static int ConnectResendMs = 500;
		internal static int MinBroadcastIntervalMs = 10;

		internal const int MaxPacketSize = 1400;
		const int MaxPendingEvents = 4096;

		// Datagram layout: [magic][kind] then, for link packets, [receiver id][sender id][token]
		// (int32 each), then [channel][payload] for data. Broadcast: [magic][kind][key][version]
		// [subversion][payload].
		const byte Magic = 0x55;
		const byte KindConnect = 1;
		const byte KindAccept = 2;
		const byte KindData = 3;
		const byte KindDisconnect = 4;
		const byte KindKeepAlive = 5;
		const byte KindBroadcast = 6;
		const int LinkHeader = 14;
		const int DataHeader = LinkHeader + 1;
		const int BroadcastHeader = 14;

		enum LinkState
		{
			Connecting,
			Connected,
			Closed,
		}

		sealed class Link
		{
			public int Id;
			public int PeerId;
			public int Token;
			public IPEndPoint Remote;
			public LinkState State;
			public long Started;
			public long LastResent;
			public long LastSent;
			public long LastHeard;
		}

		sealed class Pending
		{
			public NetworkEventType Type;
			public int ConnectionId;
			public int Channel;
			public byte[] Data;
			public NetworkError Error;
			public IPEndPoint From;
		}

		sealed class HostState
		{
			public int Id;
			public Socket Socket;
			public IPEndPoint Local;
			public int ChannelCount;
			public int MaxConnections;
			public bool Closed;
			public int NextConnectionId = 1;
			public readonly Dictionary<int, Link> Links = new Dictionary<int, Link>();
			public readonly Queue<Pending> Events = new Queue<Pending>();

			public bool Listening;
			public int Key;
			public int Version;
			public int Subversion;
			public Pending LastBroadcast;
			public readonly Dictionary<IPEndPoint, Pending> QueuedBroadcasts = new Dictionary<IPEndPoint, Pending>();

			public byte[] BroadcastPacket;
			public IPEndPoint BroadcastTarget;
			public int BroadcastInterval;
			public long NextBroadcast;
		}

		sealed class Pump
		{
			public volatile bool Stop;
			public Thread Thread;
		}

		static readonly object sync = new object();
		static readonly List<HostState> hosts = new List<HostState>();
		static Pump pump;

		static long Now => Environment.TickCount64;

		public static void Init()
		{
			// Nothing to prepare: sockets are made by AddHost. Calling it again keeps the hosts.
		}

		public static void Shutdown()
		{
			Pump stopping;
			lock (sync)
			{
				foreach (HostState host in hosts)
				{
					// Peers learn at once instead of waiting for their time-out.
					foreach (Link link in host.Links.Values)
					{
						if (link.State != LinkState.Closed)
							SendLinkPacket(host, link, KindDisconnect, null, 0, 0, 0);
					}
					host.Closed = true;
					host.Socket.Dispose();
				}
				hosts.Clear();
				stopping = pump;
				pump = null;
			}
			if (stopping != null)
			{
				stopping.Stop = true;
				if (stopping.Thread != Thread.CurrentThread)
					stopping.Thread.Join(2000);
			}
		}

		public static int AddHost(HostTopology topology, int port)
		{
			if (topology == null)
				throw new ArgumentNullException(nameof(topology));
			if (port < 0 || port > IPEndPoint.MaxPort)
				return -1;
			// Unlike UNET, which listens on all interfaces by default, the socket is bound to this
			// single loopback address, and an address that is not loopback makes AddHost return
			// -1.
			IPAddress address = ParseLoopback(UnityEngine.Host.NetworkAddress);
			if (address == null)
				return -1;

			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try
			{
				if (OperatingSystem.IsWindows())
				{
					// SIO_UDP_CONNRESET off: an unreachable port must not break later receives.
					socket.IOControl(unchecked((int)0x9800000C), new byte[4], null);
				}
				socket.Bind(new IPEndPoint(address, port));
				socket.Blocking = false;
			}
			catch (SocketException)
			{
				socket.Dispose();
				return -1;
			}

			lock (sync)
			{
				HostState host = new HostState();
				host.Id = hosts.Count;
				host.Socket = socket;
				host.Local = (IPEndPoint)socket.LocalEndPoint;
				host.ChannelCount = topology.Config.Channels.Count;
				host.MaxConnections = topology.MaxConnections;
				hosts.Add(host);
				if (pump == null)
				{
					pump = new Pump();
					pump.Thread = new Thread(Run);
					pump.Thread.IsBackground = true;
					pump.Thread.Name = "NetworkTransport";
					pump.Thread.Start(pump);
				}
				return host.Id;
			}
		}

		/// <summary>Closes the host: its links are told, its broadcast stops and its port is free again.</summary>
		public static bool RemoveHost(int hostId)
		{
			lock (sync)
			{
				HostState host = FindHost(hostId);
				if (host == null)
					return false;
				foreach (Link link in host.Links.Values)
				{
					if (link.State != LinkState.Closed)
						SendLinkPacket(host, link, KindDisconnect, null, 0, 0, 0);
				}
				host.Closed = true;
				host.Socket.Dispose();
				return true;
			}
		}

		public static int Connect(int hostId, string address, int port, int exeptionConnectionId, out byte error)
		{
			lock (sync)
			{
				HostState host = FindHost(hostId);
				if (host == null)
				{
					error = (byte)NetworkError.WrongHost;
					return 0;
				}
				IPAddress ip = ParseAddress(address);
				if (ip == null)
				{
					error = (byte)NetworkError.DNSFailure;
					return 0;
				}
				if (port <= 0 || port > IPEndPoint.MaxPort)
				{
					error = (byte)NetworkError.WrongOperation;
					return 0;
				}
				if (ActiveLinks(host) >= host.MaxConnections)
				{
					error = (byte)NetworkError.NoResources;
					return 0;
				}

				long now = Now;
				Link link = new Link();
				link.Id = host.NextConnectionId++;
				link.Token = System.Random.Shared.Next(1, int.MaxValue);
				link.Remote = new IPEndPoint(ip, port);
				link.State = LinkState.Connecting;
				link.Started = now;
				link.LastResent = now;
				link.LastHeard = now;
				host.Links.Add(link.Id, link);
				// An address off loopback is never sent to: the attempt just times out.
				SendLinkPacket(host, link, KindConnect, null, 0, 0, 0);
				error = (byte)NetworkError.Ok;
				return link.Id;
			}
		}

		public static bool Disconnect(int hostId, int connectionId, out byte error)
		{
			lock (sync)
			{
				HostState host = FindHost(hostId);
				if (host == null)
				{
					error = (byte)NetworkError.WrongHost;
					return false;
				}
				Link link;
				if (!host.Links.TryGetValue(connectionId, out link) || link.State == LinkState.Closed)
				{
					error = (byte)NetworkError.WrongConnection;
					return false;
				}
				SendLinkPacket(host, link, KindDisconnect, null, 0, 0, 0);
				// As in UNET, the caller is told through ReceiveFromHost that the link is closed.
				Close(host, link, NetworkError.Ok);
				error = (byte)NetworkError.Ok;
				return true;
			}
		}

		public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
		{
			if (buffer == null)
				throw new ArgumentNullException(nameof(buffer));
			if (size < 0 || size > buffer.Length)
				throw new ArgumentOutOfRangeException(nameof(size));
			lock (sync)
			{
				HostState host = FindHost(hostId);
				if (host == null)
				{
					error = (byte)NetworkError.WrongHost;
					return false;
				}
				Link link;
				if (!host.Links.TryGetValue(connectionId, out link) || link.State != LinkState.Connected)
				{
					error = (byte)NetworkError.WrongConnection;
					return false;
				}
				if (channelId < 0 || channelId >= host.ChannelCount)
				{
					error = (byte)NetworkError.WrongChannel;
					return false;
				}
				if (size > MaxPacketSize)
				{
					error = (byte)NetworkError.MessageToLong;
					return false;
				}
				// Whatever QoS the channel was given, the message goes out as one datagram with no
				// acknowledgement or resend, so Reliable and AllCostDelivery channels can lose
				// messages here; UNET retransmits on those channels until delivery.
				SendLinkPacket(host, link, KindData, buffer, size, channelId, 1);
				error = (byte)NetworkError.Ok;
				return true;
			}
		}

		public static NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
		{
			connectionId = 0;
			channelId = 0;
			receivedSize = 0;
			lock (sync)
			{
				HostState host = FindHost(hostId);
				if (host == null)
				{
					error = (byte)NetworkError.WrongHost;
					return NetworkEventType.Nothing;
				}
				if (host.Events.Count == 0)
				{
					error = (byte)NetworkError.Ok;
					return NetworkEventType.Nothing;
				}

				Pending ev = host.Events.Dequeue();
				connectionId = ev.ConnectionId;
				error = (byte)ev.Error;
				switch (ev.Type)
				{
					case NetworkEventType.DataEvent:
						channelId = ev.Channel;
						receivedSize = ev.Data.Length;
						int room = buffer == null ? 0 : Math.Min(bufferSize, buffer.Length);
						if (ev.Data.Length > room)
							error = (byte)NetworkError.MessageToLong;
						else
							Buffer.BlockCopy(ev.Data, 0, buffer, 0, ev.Data.Length);
						break;
					case NetworkEventType.BroadcastEvent:
						host.QueuedBroadcasts.Remove(ev.From);
						host.LastBroadcast = ev;
						break;
				}
				return ev.Type;
			}
		}

		public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error)
		{
			address = "";
			port = 0;
			network = (NetworkID)ulong.MaxValue;
			dstNode = (NodeID)0;
			lock (sync)
			{
				HostState host = FindHost(hostId);
				if (host == null)
				{
					error = (byte)NetworkError.WrongHost;
					return;
				}
				// A link closed after its ConnectEvent was queued still answers.
				Link link;
				if (!host.Links.TryGetValue(connectionId, out link))
				{
					error = (byte)NetworkError.WrongConnection;
					return;
				}
				address = link.Remote.Address.ToString();
				port = link.Remote.Port;
				error = (byte)NetworkError.Ok;
			}
		}

		public static bool StartBroadcastDiscovery(int hostId, int broadcastPort, int key, int version, int subversion, byte[] buffer, int size, int timeout, out byte error)
		{
			if (size < 0 || size > (buffer == null ? 0 : buffer.Length))
				throw new ArgumentOutOfRangeException(nameof(size));
			lock (sync)
			{
				HostState host = FindHost(hostId);
				if (host == null)
				{
					error = (byte)NetworkError.WrongHost;
					return false;
				}
				if (size > MaxPacketSize)
				{
					error = (byte)NetworkError.MessageToLong;
					return false;
				}
				if (broadcastPort <= 0 || broadcastPort > IPEndPoint.MaxPort)
				{
					error = (byte)NetworkError.WrongOperation;
					return false;
				}

				byte[] packet = new byte[BroadcastHeader + size];
				packet[0] = Magic;
				packet[1] = KindBroadcast;
				BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(2), key);
				BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(6), version);
				BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(10), subversion);
				if (size > 0)
					Buffer.BlockCopy(buffer, 0, packet, BroadcastHeader, size);

				// A new call replaces the running broadcast of this host.
				host.BroadcastPacket = packet;
				// Unlike UNET, which sends discovery to the network's broadcast address, this
				// sends only to the given port on IPv4 loopback, so only hosts on the same machine
				// can hear it.
				host.BroadcastTarget = new IPEndPoint(IPAddress.Loopback, broadcastPort);
				host.BroadcastInterval = Math.Max(timeout, MinBroadcastIntervalMs);
				host.NextBroadcast = Now + host.BroadcastInterval;
				Transmit(host, packet, packet.Length, host.BroadcastTarget);
				error = (byte)NetworkError.Ok;
				return true;
			}
		}

		public static void SetBroadcastCredentials(int hostId, int key, int version, int subversion, out byte error)
		{
			lock (sync)
			{
				HostState host = FindHost(hostId);
				if (host == null)
				{
					error = (byte)NetworkError.WrongHost;
					return;
				}
				host.Listening = true;
				host.Key = key;
				host.Version = version;
				host.Subversion = subversion;
				error = (byte)NetworkError.Ok;
			}
		}

		public static void GetBroadcastConnectionInfo(int hostId, out string address, out int port, out byte error)
		{
			address = "";
			port = 0;
			lock (sync)
			{
				Pending broadcast = LastBroadcast(hostId, out error);
				if (broadcast == null) return;
				// The datagram left the sender's own host socket, so this is the port to connect to.
				address = broadcast.From.Address.ToString();
				port = broadcast.From.Port;
			}
		}

		public static void GetBroadcastConnectionMessage(int hostId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
		{
			receivedSize = 0;
			lock (sync)
			{
				Pending broadcast = LastBroadcast(hostId, out error);
				if (broadcast == null) return;
				byte[] message = broadcast.Data;
				receivedSize = message.Length;
				int room = buffer == null ? 0 : Math.Min(bufferSize, buffer.Length);
				if (message.Length > room)
				{
					error = (byte)NetworkError.MessageToLong;
					return;
				}
				Buffer.BlockCopy(message, 0, buffer, 0, message.Length);
				error = (byte)NetworkError.Ok;
			}
		}

		// ---- internals (callers hold the lock unless said otherwise) ----

		/// <summary>The host's last heard broadcast, or null with WrongHost or WrongOperation.</summary>
		static Pending LastBroadcast(int hostId, out byte error)
		{
			HostState host = FindHost(hostId);
			error = (byte)(host == null ? NetworkError.WrongHost : host.LastBroadcast == null ? NetworkError.WrongOperation : NetworkError.Ok);
			return host?.LastBroadcast;
		}

		static HostState FindHost(int hostId)
		{
			if (hostId < 0 || hostId >= hosts.Count || hosts[hostId].Closed)
				return null;
			return hosts[hostId];
		}

		static int ActiveLinks(HostState host)
		{
			int count = 0;
			foreach (Link link in host.Links.Values)
			{
				if (link.State != LinkState.Closed)
					count++;
			}
			return count;
		}

		static IPAddress ParseAddress(string address)
		{
			if (address == null)
				return null;
			address = address.Trim();
			if (string.Equals(address, "localhost", StringComparison.OrdinalIgnoreCase))
				return IPAddress.Loopback;
			IPAddress ip;
			if (!IPAddress.TryParse(address, out ip))
				return null;
			return ip.IsIPv4MappedToIPv6 ? ip.MapToIPv4() : ip;
		}

		static IPAddress ParseLoopback(string address)
		{
			IPAddress ip = ParseAddress(address);
			return ip != null && IsLoopback(ip) ? ip : null;
		}

		static bool IsLoopback(IPAddress ip)
		{
			return ip.AddressFamily == AddressFamily.InterNetwork && IPAddress.IsLoopback(ip);
		}

		// The one place datagrams leave: anything not on IPv4 loopback is dropped here.
		static void Transmit(HostState host, byte[] packet, int length, IPEndPoint target)
		{
			if (host.Closed || !IsLoopback(target.Address))
				return;
			try
			{
				host.Socket.SendTo(packet, 0, length, SocketFlags.None, target);
			}
			catch (SocketException)
			{
				// A full socket buffer loses the datagram, as UDP would.
			}
			catch (ObjectDisposedException)
			{
			}
		}

		static void SendLinkPacket(HostState host, Link link, byte kind, byte[] payload, int size, int channel, int extra)
		{
			byte[] packet = new byte[LinkHeader + extra + size];
			packet[0] = Magic;
			packet[1] = kind;
			BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(2), link.PeerId);
			BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(6), link.Id);
			BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(10), link.Token);
			if (extra > 0)
				packet[LinkHeader] = (byte)channel;
			if (size > 0)
				Buffer.BlockCopy(payload, 0, packet, LinkHeader + extra, size);
			Transmit(host, packet, packet.Length, link.Remote);
			link.LastSent = Now;
		}

		static void Enqueue(HostState host, Pending ev)
		{
			bool droppable = ev.Type == NetworkEventType.DataEvent || ev.Type == NetworkEventType.BroadcastEvent;
			if (droppable && host.Events.Count >= MaxPendingEvents)
				return;
			host.Events.Enqueue(ev);
		}

		static void Close(HostState host, Link link, NetworkError reason)
		{
			link.State = LinkState.Closed;
			Enqueue(host, new Pending { Type = NetworkEventType.DisconnectEvent, ConnectionId = link.Id, Error = reason });
		}

		static void Run(object state)
		{
			Pump self = (Pump)state;
			List<Socket> readable = new List<Socket>();
			Dictionary<Socket, HostState> owners = new Dictionary<Socket, HostState>();
			byte[] datagram = new byte[65536];
			while (!self.Stop)
			{
				readable.Clear();
				owners.Clear();
				lock (sync)
				{
					foreach (HostState host in hosts)
					{
						if (host.Closed)
							continue;
						readable.Add(host.Socket);
						owners[host.Socket] = host;
					}
				}
				try
				{
					if (readable.Count == 0)
						Thread.Sleep(10);
					else
						Socket.Select(readable, null, null, 10000);
				}
				catch (Exception)
				{
					// A socket closed by Shutdown while waiting; the loop notices the stop.
					readable.Clear();
				}
				if (self.Stop)
					break;

				foreach (Socket socket in readable)
					Drain(owners[socket], datagram);
				lock (sync)
				{
					long now = Now;
					foreach (HostState host in hosts)
						Maintain(host, now);
				}
			}
		}

		// Called on the pump thread without the lock.
		static void Drain(HostState host, byte[] datagram)
		{
			for (int failures = 0; failures < 16; )
			{
				lock (sync)
				{
					if (host.Closed)
						return;
					EndPoint from = new IPEndPoint(IPAddress.Any, 0);
					int length;
					try
					{
						if (host.Socket.Available == 0)
							return;
						length = host.Socket.ReceiveFrom(datagram, ref from);
					}
					catch (SocketException e)
					{
						if (e.SocketErrorCode == SocketError.WouldBlock)
							return;
						failures++;
						continue;
					}
					catch (ObjectDisposedException)
					{
						return;
					}
					Handle(host, datagram, length, (IPEndPoint)from);
				}
			}
		}

		static void Handle(HostState host, byte[] data, int length, IPEndPoint from)
		{
			if (length < 2 || data[0] != Magic || !IsLoopback(from.Address))
				return;
			byte kind = data[1];
			if (kind == KindBroadcast)
			{
				if (length >= BroadcastHeader)
					HandleBroadcast(host, data, length, from);
				return;
			}
			if (length < LinkHeader)
				return;
			int receiverId = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(2));
			int senderId = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(6));
			int token = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(10));
			long now = Now;

			if (kind == KindConnect)
			{
				Link known = FindLink(host, from, token);
				if (known != null)
				{
					// The accept was lost: answer the resent request again.
					if (known.State == LinkState.Connected)
						SendLinkPacket(host, known, KindAccept, null, 0, 0, 0);
					return;
				}
				if (ActiveLinks(host) >= host.MaxConnections)
					return;
				Link link = new Link();
				link.Id = host.NextConnectionId++;
				link.PeerId = senderId;
				link.Token = token;
				link.Remote = from;
				link.State = LinkState.Connected;
				link.Started = now;
				link.LastHeard = now;
				host.Links.Add(link.Id, link);
				Enqueue(host, new Pending { Type = NetworkEventType.ConnectEvent, ConnectionId = link.Id });
				SendLinkPacket(host, link, KindAccept, null, 0, 0, 0);
				return;
			}

			Link target;
			if (receiverId != 0)
			{
				if (!host.Links.TryGetValue(receiverId, out target) || target.Token != token || !target.Remote.Equals(from))
					return;
			}
			else
			{
				target = FindLink(host, from, token);
				if (target == null)
					return;
			}
			if (target.State == LinkState.Closed)
				return;
			target.LastHeard = now;

			if (target.State == LinkState.Connecting)
			{
				if (kind == KindDisconnect)
				{
					Close(host, target, NetworkError.Ok);
					return;
				}
				// Any answer from the peer completes the handshake, even if its accept was lost.
				target.PeerId = senderId;
				target.State = LinkState.Connected;
				Enqueue(host, new Pending { Type = NetworkEventType.ConnectEvent, ConnectionId = target.Id });
			}

			switch (kind)
			{
				case KindData:
					if (length < DataHeader)
						return;
					byte[] payload = new byte[length - DataHeader];
					Buffer.BlockCopy(data, DataHeader, payload, 0, payload.Length);
					Enqueue(host, new Pending { Type = NetworkEventType.DataEvent, ConnectionId = target.Id, Channel = data[LinkHeader], Data = payload });
					break;
				case KindDisconnect:
					Close(host, target, NetworkError.Ok);
					break;
			}
		}

		static Link FindLink(HostState host, IPEndPoint from, int token)
		{
			foreach (Link link in host.Links.Values)
			{
				if (link.Token == token && link.Remote.Equals(from))
					return link;
			}
			return null;
		}

		static void HandleBroadcast(HostState host, byte[] data, int length, IPEndPoint from)
		{
			if (!host.Listening || from.Equals(host.Local))
				return;
			int key = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(2));
			int version = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(6));
			int subversion = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(10));
			if (key != host.Key || version != host.Version || subversion != host.Subversion)
				return;
			byte[] message = new byte[length - BroadcastHeader];
			Buffer.BlockCopy(data, BroadcastHeader, message, 0, message.Length);

			// One pending event per sender: a repeat not yet read only refreshes the message.
			Pending queued;
			if (host.QueuedBroadcasts.TryGetValue(from, out queued))
			{
				queued.Data = message;
				return;
			}
			Pending ev = new Pending { Type = NetworkEventType.BroadcastEvent, Data = message, From = from };
			if (host.Events.Count >= MaxPendingEvents)
				return;
			host.QueuedBroadcasts[from] = ev;
			host.Events.Enqueue(ev);
		}

		static void Maintain(HostState host, long now)
		{
			if (host.Closed)
				return;
			foreach (Link link in host.Links.Values)
			{
				switch (link.State)
				{
					case LinkState.Connecting:
						if (now - link.Started >= ConnectTimeoutMs)
						{
							Close(host, link, NetworkError.Timeout);
						}
						else if (now - link.LastResent >= ConnectResendMs)
						{
							link.LastResent = now;
							SendLinkPacket(host, link, KindConnect, null, 0, 0, 0);
						}
						break;
					case LinkState.Connected:
						if (now - link.LastHeard >= DisconnectTimeoutMs)
							Close(host, link, NetworkError.Timeout);
						else if (now - link.LastSent >= KeepAliveIntervalMs)
							SendLinkPacket(host, link, KindKeepAlive, null, 0, 0, 0);
						break;
				}
			}
			if (host.BroadcastPacket != null && now >= host.NextBroadcast)
			{
				host.NextBroadcast = now + host.BroadcastInterval;
				Transmit(host, host.BroadcastPacket, host.BroadcastPacket.Length, host.BroadcastTarget);
			}
		}
	}

	public class NetworkWriter
	{
		byte[] buffer = new byte[64];
		int position;

		public NetworkWriter()
		{
		}

		// The bytes written so far, as a new array.
		public byte[] ToArray()
		{
			byte[] copy = new byte[position];
			Buffer.BlockCopy(buffer, 0, copy, 0, position);
			return copy;
		}

		// The whole internal buffer, padding included (not a copy).
		public byte[] AsArray()
		{
			return buffer;
		}

		public void SeekZero()
		{
			position = 0;
		}

		public void Write(byte value)
		{
			Reserve(1);
			buffer[position++] = value;
		}

		public void Write(bool value)
		{
			Write(value ? (byte)1 : (byte)0);
		}

		public void Write(int value)
		{
			Reserve(4);
			BinaryPrimitives.WriteInt32LittleEndian(buffer.AsSpan(position), value);
			position += 4;
		}

		public void Write(long value)
		{
			Reserve(8);
			BinaryPrimitives.WriteInt64LittleEndian(buffer.AsSpan(position), value);
			position += 8;
		}

		public void Write(float value)
		{
			Write(BitConverter.SingleToInt32Bits(value));
		}

		public void Write(string value)
		{
			if (value == null)
			{
				WriteCount(0);
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			if (bytes.Length > ushort.MaxValue)
				throw new ArgumentException("NetworkWriter: string longer than " + ushort.MaxValue + " bytes");
			WriteCount(bytes.Length);
			Reserve(bytes.Length);
			Buffer.BlockCopy(bytes, 0, buffer, position, bytes.Length);
			position += bytes.Length;
		}

		public void Write(Vector3 value)
		{
			Write(value.x);
			Write(value.y);
			Write(value.z);
		}

		void WriteCount(int count)
		{
			Reserve(2);
			BinaryPrimitives.WriteUInt16LittleEndian(buffer.AsSpan(position), (ushort)count);
			position += 2;
		}

		// Grows by x1.5 (rounded up) whenever a write reaches the end: 64, 96, 144, 216, ...
		void Reserve(int count)
		{
			int size = buffer.Length;
			if (position + count < size)
				return;
			while (position + count >= size)
				size = (size * 3 + 1) / 2;
			Array.Resize(ref buffer, size);
		}
	}

	public class NetworkReader
	{
		readonly byte[] buffer;
		int position;

		public NetworkReader(byte[] buffer)
		{
			if (buffer == null)
				throw new ArgumentNullException(nameof(buffer));
			this.buffer = buffer;
		}

		public byte ReadByte()
		{
			Need(1);
			return buffer[position++];
		}

		public bool ReadBoolean()
		{
			return ReadByte() == 1;
		}

		public int ReadInt32()
		{
			Need(4);
			int value = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(position));
			position += 4;
			return value;
		}

		public long ReadInt64()
		{
			Need(8);
			long value = BinaryPrimitives.ReadInt64LittleEndian(buffer.AsSpan(position));
			position += 8;
			return value;
		}

		public float ReadSingle()
		{
			return BitConverter.Int32BitsToSingle(ReadInt32());
		}

		public string ReadString()
		{
			Need(2);
			int count = BinaryPrimitives.ReadUInt16LittleEndian(buffer.AsSpan(position));
			position += 2;
			if (count == 0)
				return "";
			Need(count);
			string value = Encoding.UTF8.GetString(buffer, position, count);
			position += count;
			return value;
		}

		public Vector3 ReadVector3()
		{
			float x = ReadSingle();
			float y = ReadSingle();
			float z = ReadSingle();
			return new Vector3(x, y, z);
		}

		void Need(int count)
		{
			if (position + count > buffer.Length)
				throw new IndexOutOfRangeException("NetworkReader: read of " + count + " bytes at " + position + " runs past the end (" + buffer.Length + ")");
		}
	}
}
