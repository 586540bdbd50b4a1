/*
 * Runs the client side of joining a room and tracks remote players. When the manager reports the
 * client ready, a JoinRoom request is sent. The server's reply stores the room id and, outside
 * team modes, spawns the local player at once. Team modes wait for JoinTeam to be called.
 * PlayerSpawn messages create remote bodies in Players, and DisconnectRemote messages destroy
 * them. Events report each of these steps to listeners such as SpectateManager.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Oblerio
{
	public class PlayersManager : NetworkComponent
	{
		public event Action OnJoinedToRoom;
		public event Action OnLocalPlayerSpawn;
		public event Action<PlayerInfo> OnRemomePlayerSpawn;
		public event Action<PlayerInfo> OnRemomePlayerDisconnect;

		[System.Serializable]
		public class TeamTexture
		{
			public RoomObjectID TeamID;
			public Texture Texture;
		}

		public class PlayersDictionary : Dictionary<int, PlayerInfo>
		{
			/// <summary>
			/// Walks Values in enumeration order, so each call is linear in Count. Any index
			/// outside 0..Count-1, including a negative one, returns null. With three players,
			/// GetPlayer(2) returns the third value enumerated and GetPlayer(3) returns null.
			/// </summary>
			public PlayerInfo GetPlayer(int index)
			{
				if(index >= Count || Count == 0)
					return null;

				var i = 0;
				foreach(var player in Values)
				{
					if(i == index)
						return player;
					i++;
				}
				return null;
			}
		}

		[HideInInspector]
		public RoomObjectID TeamID;
		[HideInInspector]
		public int RoomId = -1;
		public RoomType JoinGameType = RoomType.DeathMatch;
		public bool TeamBased;
		public PlayersDictionary Players = new PlayersDictionary();
		public GameObject RemotePlayerPrefab;
		public PlayersManager.TeamTexture[] TeamTextures;

		[HideInInspector]
		public ServerNetworkManager Manager;

		[HideInInspector]
		public LocalPlayer LocalPlayer;

		protected virtual void Start()
		{
			Manager = (ServerNetworkManager)net.manager;
			Manager.OnClientReady += OnClientReady;

			net.AddMessageHandler(NetworkMessageType.JoinRoom, OnJoinRoom);
			net.AddMessageHandler(NetworkMessageType.PlayerSpawn, OnPlayerSpawn);
			net.AddMessageHandler(NetworkMessageType.DisconnectRemote, OnDisconnectRemote);
		}

		void OnClientReady()
		{
			var message = net.InitWriter(NetworkMessageType.JoinRoom);
			// Field order must match what the server reads: game type, room id, then team id.
			message.Write(JoinGameType);
			message.Write(RoomId);
			message.Write(TeamID);
			net.SendReliable(message);
		}

		void OnJoinRoom(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
		{
			// Replies that arrive after the local player exists are ignored, so the room id is set
			// only once per local player.
			if(LocalPlayer == null)
			{
				RoomId = reader.ReadInt32();
				Debug.Log("OnJoinRoom: " + RoomId);
				OnJoinedToRoom?.Invoke();

				if(!TeamBased)
					JoinTeam(RoomObjectID.Team1);
			}
		}

		public void JoinTeam(RoomObjectID team_id)
		{
			LocalPlayer = PlayerBodySpawn.Spawn();
			// The local body's network id is the client id from the manager.
			LocalPlayer.net.UID = Manager.ClientID;

			if(TeamBased)
			{
				TeamID = team_id;
				LocalPlayer.Team.TeamID = TeamID;
				ApplyTeamColor(LocalPlayer.GetComponent<TeamPlayer>(), TeamID);
			}

			var message = net.InitWriter(NetworkMessageType.PlayerSpawn);
			message.Write(LocalPlayer.net.UID);
			message.Write(LocalPlayer.transform.position);
			// team_id is sent even when TeamBased is off, in which case OnJoinRoom passes Team1.
			message.Write(team_id);
			net.SendReliable(message);

			OnLocalPlayerSpawn?.Invoke();

			Debug.Log("OnJoinGame: " + LocalPlayer.net.UID);
		}

		void ApplyTeamColor(TeamPlayer team_player, RoomObjectID team_id)
		{
			// Every entry matching the team is applied, so a later duplicate wins. With no match,
			// the materials stay unchanged. Reading renderer.material gives each renderer its own
			// material instance.
			foreach(var tt in TeamTextures)
			{
				if(tt.TeamID == team_id)
				{
					foreach(var r in team_player.BodyRenders)
						r.material.mainTexture = tt.Texture;
				}
			}
		}

		void OnPlayerSpawn(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
		{
			// Reads must follow the sender's order exactly: id, name, network id, position, yaw,
			// grounded, plus a team id in team modes only.
			var id = reader.ReadInt32();
			var name = reader.ReadString();
			var net_id = reader.ReadInt32();
			var pos = reader.ReadVector3();
			var yaw = reader.ReadSingle();
			var grounded = reader.ReadBoolean();

			var player_info = new PlayerInfo();
			player_info.ID = id;
			player_info.Name = name;

			// Throws if a player with this id is already listed.
			Players.Add(player_info.ID, player_info);

			var obj = Instantiate(RemotePlayerPrefab);
			var move = obj.GetComponent<RemotePlayerMove>();
			move.net.UID = net_id;
			move.transform.position = pos;
			// Only yaw is sent, so the remote body is kept upright.
			move.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
			move.IsGrounded = grounded;
			player_info.PlayerBody = move.net;

			if(TeamBased)
			{
				var remote_team = player_info.PlayerBody.GetComponent<TeamPlayer>();
				remote_team.TeamID = reader.ReadRoomObjectID();
				ApplyTeamColor(player_info.PlayerBody.GetComponent<TeamPlayer>(), remote_team.TeamID);
			}

			OnRemomePlayerSpawn?.Invoke(player_info);

			Debug.Log("Remote: " + player_info.ID + " | " + player_info.Name + " | " + net_id);
		}

		void OnDisconnectRemote(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
		{
			var id = reader.ReadInt32();
			if(Players.ContainsKey(id))
			{
				var player_info = Players[id];
				// The entry is removed before listeners are told, so SpectateManager picks among
				// the remaining players only. Destroy is deferred to the end of the frame, so the
				// body's components are still reachable in those callbacks.
				Players.Remove(id);
				if(player_info.PlayerBody != null)
					Destroy(player_info.PlayerBody.gameObject);
				OnRemomePlayerDisconnect?.Invoke(player_info);
				Debug.Log("OnDisconnectRemote: (" + id + ") " + player_info.Name);
			}
			else
			{
				Debug.Log("OnDisconnectRemote: (" + id + ") PLAYER NOT FOUND");
			}
		}
	}
}
