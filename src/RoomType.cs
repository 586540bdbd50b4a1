namespace Oblerio
{
	/// <summary>
	/// The room a client joins, sent as a byte in JoinRoom.
	/// </summary>
	public enum RoomType
	{
		DeathMatch,
		TeamDeathMatch,
		CaptureTheFlag,
		Tournament
	}
}
