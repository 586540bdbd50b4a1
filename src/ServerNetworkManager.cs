/*
 * Routes this client's traffic through the ServerConnection on the same object. After every
 * connect it sends a ClientInfo message with the app version, the device model and the ids it
 * already holds. The server's ClientInfo reply sets those ids, or reloads the scene if it changes
 * ones already assigned, and then raises OnClientReady. Every other incoming message goes to the
 * handler its target network object registered for that type. All send overloads ignore PlayerInfo
 * and use the single server connection.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.Networking.Types;
using System;

namespace Oblerio
{
    public class ServerNetworkManager : NetworkManager
    {
        [HideInInspector]
        public ServerConnection Connection;
        /// <summary>
        /// -1 means no id has been assigned yet, and the first ClientInfo message carries that
        /// value.
        /// </summary>
        [HideInInspector]
        public int ClientID = -1;
        [HideInInspector]
        public long ServerID = -1;

        public event Action OnClientReady;



        void Awake()
        {
            Connection = GetComponent<ServerConnection>();
            Connection.OnConnected += Connection_OnConnected;
            Connection.OnReceived += Connection_OnReceived;
        }

        void OnApplicationPause(bool paused)
        {
            // Pausing the app drops the connection; nothing here reconnects.
            if (paused)
            {
                Connection.Disconnect();
            }
        }
        
        void Connection_OnConnected()
        {
            TpsNetworkWriter writer = new TpsNetworkWriter();
            // The order here (type, version string, model string, int32 client id, int64 server
            // id) must match what the server reads.
            writer.Write(NetworkMessageType.ClientInfo);
            writer.Write(Application.version);
            writer.Write(SystemInfo.deviceModel);
            writer.Write(ClientID);
            writer.Write(ServerID);
            Connection.SendReliable(writer.ToArray());
            Debug.Log("SEND ClientInfo: " + ClientID);
        }

        void Connection_OnReceived(byte[] data)
        {
            TpsNetworkReader reader = new TpsNetworkReader(data);
            NetworkMessageType type = reader.ReadMessageType();

            switch (type)
            {
                case NetworkMessageType.ClientInfo: OnClientInfo(reader); break;
                default: CallNetworkObject(type, reader); break;
            }
            
        }
        
        void OnClientInfo(TpsNetworkReader reader)
        {
            int new_client_id = reader.ReadInt32();
            long new_server_id = reader.ReadInt64();
            
            // Example: with ClientID 3 and ServerID 42 stored, a reply of 3 and 42 is accepted,
            // but a reply with ClientID 5 reloads the active scene. While a field is still -1, any
            // value is accepted for it.
            if ((this.ClientID > -1 && this.ClientID != new_client_id) || (this.ServerID > -1 && this.ServerID != new_server_id))
            {
                Debug.Log("ServerID and/or ClientID Changed - Reload Scene");
                SceneManager.LoadScene(SceneManager.GetActiveScene().name);
                return;
            }
            
            this.ClientID = new_client_id;
            this.ServerID = new_server_id;
            Debug.Log("[OnInitClient] ClientID: " + ClientID + " ServerID: " + ServerID);
            
            if (OnClientReady != null)
            {
                OnClientReady();
            }
            
        }

        void CallNetworkObject(NetworkMessageType type, TpsNetworkReader reader)
        {
            // Every other message carries a 32-bit network id right after its type, followed by
            // the payload the handler reads.
            int network_id = reader.ReadInt32();
            if (NetworkObjects.ContainsKey(network_id))
            {
                NetworkObject no = NetworkObjects[network_id];
                NetworkMessageHandlers handlers = no.MessageHandlers;
                if (handlers.ContainsKey(type))
                {
                    // Handlers receive a null PlayerInfo.
                    handlers[type].Invoke(null, type, reader);
                }
                else
                {
                    Debug.Log("NetworkObject don't have handler: (" + network_id + ") " + type);
                }
            }
            else
            if (type != NetworkMessageType.PlayerPosition && type != NetworkMessageType.BoxPosition)
            {
                Debug.Log("NetworkObject not found: (" + network_id + ") " + type);
            }
        }
        
        public override void SendReliable(byte[] data)
        {
            Connection.SendReliable(data);
        }

        public override void SendUnReliable(byte[] data)
        {
            Connection.SendUnReliable(data);
        }

        public override void SendReliable(PlayerInfo pi, byte[] data)
        {
            Connection.SendReliable(data);
        }
        
        public override void SendUnReliable(PlayerInfo pi, byte[] data)
        {
            Connection.SendUnReliable(data);
        }

    }
}
