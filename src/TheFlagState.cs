namespace Oblerio
{
	/// <summary>
	/// Sent as a byte in FlagState. Wait and Base both name the flag at its base.
	/// </summary>
	public enum TheFlagState
	{
		Wait,
		Base = Wait,
		Moving,
		Droped
	}
}
