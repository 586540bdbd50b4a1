/*
 * Three seconds after start, and only if still enabled, connects the ServerConnection on this
 * object to the server address and port from the multiplayer section of Config. On each disconnect
 * it schedules a new attempt.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;

namespace Oblerio
{
    public class OnlinePartySearch : MonoBehaviour
    {
        public float AutoReconnectInterval;

        ServerConnection connection;

        System.Collections.IEnumerator Start()
        {
            yield return new WaitForSeconds(3);

            if (enabled)
            {
                connection = GetComponent<ServerConnection>();
                connection.OnDisconnected += Connection_OnDisconnected;
                Connect();
            }
        }

        void Connect()
        {
            // Returning early avoids the error that ServerConnection.Connect logs when a
            // connection is already under way.
            if (connection.connecting || connection.connected)
            {
                return;
            }

            connection.Connect(Config.Data["multiplayer"]["server_ip"].Value, Config.Data["multiplayer"]["server_port"].AsInt);
        }
        
        void Connection_OnDisconnected()
        {
            // Zero or a negative interval turns automatic reconnection off.
            if (AutoReconnectInterval > 0)
            {
                Invoke("Connect", AutoReconnectInterval);
            }
        }
    }
}
