/*
 * Declares delegate signatures for raw connection messages and for typed messages attributed to a
 * player.
 */
using UnityEngine.Networking;

namespace Oblerio {
	public delegate void NetworkConnectionMessage (NetworkConnection connection, TpsNetworkReader reader, int channel_id, byte[] data);

	public delegate void MessageHandler (PlayerInfo pi, NetworkMessageType message_type, TpsNetworkReader reader);
}
