/*
 * Declares the message kinds exchanged over the network, identifiers of objects in a room, and
 * kinds of room objects. All values are implicit and follow declaration order, so inserting a
 * member shifts the number of every later one.
 */
using UnityEngine.Networking;


namespace Oblerio {
	public enum NetworkMessageType {

		Direct,
		ClientInfo,
		JoinRoom,
		IncompatibleClient,
		DisconnectRemote,

		GameSessionStart,
		GameSessionWin,
		GameSessionFail,
		StartMatch,
		StopMatch,
		AddMatchTime,

		DeviceHealth,
		JoinTeam,

		SpawnObjects,
		RegisterSpawner,

		FlagState,
		FlagDroped,
		FlagReturned,
		FlagDelivered,

		TransformRemote,

		Test1,

		ApplyHit,
		BoxApplyHit,
		BoxPosition,
		BoxPositionStop,

		ServerOn,
		ServerOff,

		PlayerSpawn,
		PlayerPosition,
		PlayerShoot,
		PlayerDead,
		PlayerRespawn,
		PlayerGrounded,

		SpawnObject,
		ChangeOwner,

		AmmoSpawn,

		PickupReset,
		PickupRequest,
		PickupCommit,
		PickupReject,

		ScoresInit,
		ScoresUpdate,

		/// <summary>
		/// Each weapon has a shot message and a separate empty-magazine message. Each weapon
		/// registers handlers for its own pair in ListenRemoteEvents.
		/// </summary>
		ShootAssaultRifle,
		ShootAssaultRifleEmpty,
		ShootHeavyRifle,
		ShootHeavyRifleEmpty,
		ShootShootgun,
		ShootShootgunEmpty,

		SceneLoaded,
		ChangeScene
	}

	public enum RoomObjectID {

		/// <summary>
		/// The weapons' team check treats None as no team, which turns off same-team hit filtering.
		/// </summary>
		None,

		GameSession,

		Player1,
		Player2,
		Player3,
		Player4,
		Player5,
		Player6,
		Player7,
		Player8,
		Player9,
		Player10,

		Ammo1,
		Ammo2,
		Ammo3,
		Ammo4,
		Ammo5,
		Ammo6,
		Ammo7,
		Ammo8,
		Ammo9,

		Team1,
		Team2,
		Team3,
		Team4,

		FlagBase1,
		FlagBase2,
		FlagBase3,
		FlagBase4,

		Flag1,
		Flag2,
		Flag3,
		Flag4,

		SpectatorTeam
	}

	public enum RoomObjectType {
	
		None,
		Ammo,
		Point,
		Flag
	}
}
