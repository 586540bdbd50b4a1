/*
 * Client side of a low-level NetworkTransport link to one server. Start opens a host on socketPort
 * with a reliable and an unreliable channel and enables broadcast reception; a broadcast heard
 * while idle connects to its sender. Update drains every pending transport event each frame and
 * routes it to virtual handlers. These handlers track the connecting and connected flags, remember
 * the connection id and raise OnConnected, OnDisconnected and OnReceived.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Types;

namespace Oblerio
{
    public class ServerConnection : MonoBehaviour
    {
        protected int socketPort = 11000;

        const int network_version = 7;
        const int broadcast_message_size = 1024;
        const int receive_message_size = 1024;

        protected int reliable_channel_id;
        protected int unreliable_channel_id;
        protected int socketId;
        protected int connection_id;

        [HideInInspector]
        public bool connecting;
        [HideInInspector]
        public bool connected;
        
        public event Action OnConnected;
        public event Action OnDisconnected;
        public event Action<byte[]> OnReceived;

        byte[] broadcast_message_buffer = new byte[broadcast_message_size];
        byte[] receive_message_buffer = new byte[receive_message_size];



        void Start()
        {
            NetworkTransport.Init();

            ConnectionConfig config = new ConnectionConfig();
            config.NetworkDropThreshold = 50; // 50%
            // The channel ids returned here are the ones SendReliable and SendUnReliable pass to
            // Send.
            reliable_channel_id = config.AddChannel(QosType.Reliable);
            unreliable_channel_id = config.AddChannel(QosType.Unreliable);

            // The topology allows up to ten connections on this host.
            HostTopology topology = new HostTopology(config, 10);
            socketId = NetworkTransport.AddHost(topology, socketPort);

            ListenBroadcast();
        }
        
        byte ListenBroadcast()
        {
            byte error;
            // The key 1, version network_version and subversion 7 must match the broadcasting
            // server's settings, or its broadcasts are not delivered here.
            NetworkTransport.SetBroadcastCredentials(socketId, 1, network_version, 7, out error);
            return error;
        }

        void OnDestroy()
        {
            // Shutdown stops the whole NetworkTransport layer, not only this host.
            NetworkTransport.Shutdown();
        }



        public void Connect(string ip, int port)
        {
            if (connecting || connected)
            {
                Debug.LogError("ServerConnection.Connect(): Already connecting or connected");
                return;
            }

            Debug.Log("Connecting: " + ip + ":" + port);
            
            // connecting is raised before the transport call so that overlapping requests are
            // rejected. It is cleared here only on an immediate error; otherwise it stays set
            // until a connect or disconnect event arrives.
            connecting = true;
            byte error;
            NetworkTransport.Connect(socketId, ip, port, 0, out error);

            if (error != (byte)NetworkError.Ok)
            {
                Debug.LogError("Connect Error: " + error);
                connecting = false;
            }
        }

        public void Disconnect()
        {
            byte error;
            NetworkTransport.Disconnect(socketId, connection_id, out error);
        }
        
        void Update()
        {
            int recConnectionId;
            int recChannelId;
            int dataSize;
            byte error;
            NetworkEventType recData;

            // The loop repeats until ReceiveFromHost returns Nothing, so every event queued since
            // the last frame is handled in the same Update. Errors are only logged, and the event
            // is still dispatched.
            do
            {
                recData = NetworkTransport.ReceiveFromHost(
                    socketId, out recConnectionId, out recChannelId,
                    receive_message_buffer, receive_message_size, out dataSize, out error);

                if (error != (byte)NetworkError.Ok)
                {
                    Debug.Log(recData + ": " + error);
                }

                switch (recData)
                {
                    case NetworkEventType.BroadcastEvent:
                        // All handlers receive the same 1024-byte buffer, which the next
                        // ReceiveFromHost call overwrites, so its contents must be used before the
                        // handler returns.
                        OnBroadcastEvent(recConnectionId, recChannelId, receive_message_buffer, receive_message_size, dataSize, error); break;
                    case NetworkEventType.ConnectEvent:
                        OnConnectEvent(recConnectionId, recChannelId, receive_message_buffer, receive_message_size, dataSize, error); break;
                    case NetworkEventType.DataEvent:
                        OnDataEvent(recConnectionId, recChannelId, receive_message_buffer, receive_message_size, dataSize, error); break;
                    case NetworkEventType.DisconnectEvent:
                        OnDisconnectEvent(recConnectionId, recChannelId, receive_message_buffer, receive_message_size, dataSize, error); break;
                }
            }
            while (recData != NetworkEventType.Nothing);
        }

        
        protected virtual void OnBroadcastEvent(int recConnectionId, int recChannelId, byte[] recBuffer, int bufferSize, int dataSize, byte error)
        {
            // Once a connect has started or succeeded, further broadcasts are ignored.
            if (connecting || connected)
            {
                return;
            }

            string ip;
            int port;
            byte broadcast_error;
            NetworkTransport.GetBroadcastConnectionInfo(socketId, out ip, out port, out broadcast_error);

            int size;
            byte read_error;
            NetworkTransport.GetBroadcastConnectionMessage(socketId, broadcast_message_buffer, broadcast_message_size, out size, out read_error);

            // The message buffer is passed whole; size, the number of bytes actually read, is not
            // forwarded.
            OnBroadcastMessage(ip, port, broadcast_message_buffer);
        }
        
        protected virtual void OnBroadcastMessage(string ip, int port, byte[] message)
        {
            Debug.Log("OnBroadcastMessage: " + ip + ":" + port);
            Connect(ip, port);
        }
               
        protected virtual void OnConnectEvent(int recConnectionId, int recChannelId, byte[] recBuffer, int bufferSize, int dataSize, byte error)
        {
            string address;
            int port;
            NetworkID network;
            NodeID node;
            byte connection_error;
            NetworkTransport.GetConnectionInfo(socketId, recConnectionId, out address, out port, out network, out node, out connection_error);

            OnConnectEvent(recConnectionId, recChannelId, address, port, network, node, error);
        }

        protected virtual void OnConnectEvent(int recConnectionId, int recChannelId, string address, int port, NetworkID network, NodeID node, byte error)
        {
            Debug.Log("OnConnectEvent: " + address);

            // Each connect event overwrites connection_id, so this class follows only the latest
            // connection.
            connection_id = recConnectionId;
            connecting = false;
            connected = true;
            
            if (OnConnected != null)
            {
                OnConnected();
            }
        }

        protected virtual void OnDisconnectEvent(int recConnectionId, int recChannelId, byte[] recBuffer, int bufferSize, int dataSize, byte error)
        {
            Debug.Log("OnDisconnectEvent: " + recConnectionId);

            // Both flags are cleared whatever connection id the event carries, which lets a new
            // Connect go through.
            connecting = false;
            connected = false;

            if (OnDisconnected != null)
            {
                OnDisconnected();
            }
        }

        protected virtual void OnDataEvent(int recConnectionId, int recChannelId, byte[] recBuffer, int bufferSize, int dataSize, byte error)
        {
            TpsNetworkReader reader = new TpsNetworkReader(recBuffer);
            NetworkMessageType type = reader.ReadMessageType();
            
            if (OnReceived != null)
            {
                // Subscribers get the full receive buffer rather than a copy trimmed to dataSize,
                // so the message's own layout must define its length.
                OnReceived(recBuffer);
            }
        }

        public void SendReliable(byte[] buffer)
        {
            Send(reliable_channel_id, buffer);
        }

        public void SendUnReliable(byte[] buffer)
        {
            Send(unreliable_channel_id, buffer);
        }

        public void Send(int channel_id, byte[] buffer)
        {
            byte error;
            // The whole array length is sent on the connection id stored by the last connect
            // event.
            NetworkTransport.Send(socketId, connection_id, channel_id, buffer, buffer.Length, out error);
        }
        
    }
}
