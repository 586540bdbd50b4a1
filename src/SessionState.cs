using SimpleJSON;

namespace Oblerio
{
	/// <summary>
	/// Values kept for the app session, across scene loads.
	/// </summary>
	public static class SessionState
	{
		public static JSONClass Data = new JSONClass();
	}
}
