/*
 * Maps each message type to the one handler that receives it on a connection.
 */
using System.Collections.Generic;

namespace Oblerio
{
	public class NetworkConnectionMessageHandlers : Dictionary<NetworkMessageType, NetworkConnectionMessage>
	{
	}
}
