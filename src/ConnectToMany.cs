/*
 * OnConnection is subscribed before Init and the Connect calls run. Every connection it reports
 * then gets receive and disconnect handlers, and each listed address is dialled on the same Port.
 */
using UnityEngine;

namespace Oblerio
{
    /// <summary>
    /// Test component that opens a NetworkSocket to its endpoints (Addresses on Port) and polls it every frame.
    /// </summary>
    public class ConnectToMany : MonoBehaviour
    {
        public NetworkSocket Socket;
        public string[] Addresses = { "192.168.11.20", "203.0.113.21" };
        public int Port = 10422;
        
        void Start()
        {
            Socket.OnConnection += Socket_OnConnection;
            Socket.Init();

            // Connect is called once per entry, so an empty Addresses array opens no connection.
            foreach (var address in Addresses)
                Socket.Connect(address, Port);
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
            Socket.Receive();
        }

    }
}
