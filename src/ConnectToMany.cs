using UnityEngine;

namespace Oblerio
{
    /// <summary>
    /// Test component that opens a NetworkSocket to two fixed endpoints and polls it every frame.
    /// </summary>
    public class ConnectToMany : MonoBehaviour
    {
        public NetworkSocket Socket;
        
        void Start()
        {
            // Subscribes before Init so no connection event is missed.
            Socket.OnConnection += Socket_OnConnection;
            Socket.Init();

            Socket.Connect("192.168.11.20", 10422);
            Socket.Connect("203.0.113.21", 10422);
        }
        
        void Socket_OnConnection(NetworkConnection connection)
        {
            connection.OnReceive += Connection_OnReceive;
            connection.OnDisconnect += Connection_OnDisconnect;
        }

        void Connection_OnReceive(NetworkConnection cn, int channel_id, byte[] data)
        {
            
        }

        void Connection_OnDisconnect(NetworkConnection cn)
        {
            
        }

        void Update()
        {
            // Events are delivered only while this polls.
            Socket.Receive();
        }

    }
}
