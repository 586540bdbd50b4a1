using System.Net.Sockets;

namespace Oblerio
{
	static class SocketExtensions
	{
		/// <summary>
		/// Polling readable with no bytes available means the peer closed the socket. A
		/// SocketException also counts as disconnected.
		/// </summary>
		public static bool IsConnected(this Socket socket)
		{
			try
			{
				return !(socket.Poll(1, SelectMode.SelectRead) && socket.Available == 0);
			}
			catch(SocketException)
			{
				return false;
			}
		}
	}
}
