/*
 * Registers a scene object with the NetworkManager, gives it a numeric identity, and builds and
 * sends its messages. A single writer per object is reused for every message. Each Init method
 * writes a header into it, then the caller appends a payload and passes it to one of the Send
 * methods. Registration happens in Start and removal in OnDestroy, and every send is dropped
 * silently when no manager was found.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Oblerio
{
    [DisallowMultipleComponent]
    public sealed class NetworkObject : MonoBehaviour
    {
        [HideInInspector]
        public NetworkManager manager;

        [HideInInspector]
        public bool SkipAddNetworkObject = false;

        public RoomObjectID ID;

        /// <summary>
        /// Holds the runtime-assigned id, which stays -1 until set.
        /// </summary>
        private int uid = -1;
        [HideInInspector]
        public int UID
        {
            // A fixed RoomObjectID takes precedence over the assigned id, so setting UID has no
            // visible effect unless ID is None.
            get
            {
                return ID == RoomObjectID.None ? uid : (int)ID;
            }
            set
            {
                uid = value;
            }
        }

        public NetworkMessageHandlers MessageHandlers = new NetworkMessageHandlers();

        void Awake()
        {
            manager = FindObjectOfType<NetworkManager>();
        }

        void Start()
        {
            // Awake runs first and fills manager, so a missing NetworkManager or a set
            // SkipAddNetworkObject leaves the object unregistered.
            if (manager != null  && !SkipAddNetworkObject)
            {
                manager.AddNetworkObject(this);
            }
            
        }

        public void AddMessageHandler(NetworkMessageType type, MessageHandler handler)
        {
            // Dictionary.Add throws an ArgumentException if a handler for this type was already
            // added.
            MessageHandlers.Add(type, handler);
        }

        TpsNetworkWriter writer;
        /// <summary>
        /// Returns the shared writer as it stands, with no reset, so whatever was written before is
        /// still in it.
        /// </summary>
        public TpsNetworkWriter InitWriter()
        {
            if (writer == null) 
                writer = new TpsNetworkWriter();
            
            return writer;
        }

        public TpsNetworkWriter InitWriter(NetworkMessageType type)
        {
            if (writer == null)
                writer = new TpsNetworkWriter();

            // Write(NetworkMessageType) seeks to zero first, so each message starts the writer
            // afresh, as InitDirectWriter's SeekZero does.
            writer.Write(type);
            // Header layout here: message type, then UID.
            writer.Write(UID);
            return writer;
        }

        public TpsNetworkWriter InitDirectWriter ( NetworkMessageType type, PlayerInfo pi )
        {
            return InitDirectWriter(type, pi.ID);
        }

        public TpsNetworkWriter InitDirectWriter (NetworkMessageType type, int player_id)
        {
            if (writer == null)
                writer = new TpsNetworkWriter();

            // Layout here: a zero byte, the target player id, the message type as one byte, then
            // UID.
            writer.SeekZero();
            // For direct messages, instead of an UID we specify the player id
            ((NetworkWriter)writer).Write((byte)0);
            writer.Write(player_id);
            writer.Write((byte)type);
            
            
            writer.Write(UID);
            
            return writer;
        }

        /// <summary>
        /// Removal is requested even for objects that skipped registration.
        /// </summary>
        void OnDestroy()
        {
            if ( manager != null )
            {
                manager.RemoveNetworkObject(this);
            }            
        }

        /// <summary>
        /// The send overloads differ only in whether a target player is given and whether the
        /// caller passes a writer or raw bytes.
        /// </summary>
        public void SendReliable(PlayerInfo pi, NetworkWriter writer)
        {
            if (manager != null)
            {
                // ToArray gives the bytes written, not the writer's whole internal buffer.
                manager.SendReliable(pi, writer.ToArray());
            }            
        }

        public void SendReliable(PlayerInfo pi, byte[] buffer)
        {
            if (manager != null)
            {
                manager.SendReliable(pi, buffer);
            }
        }

        public void SendReliable(NetworkWriter writer)
        {
            if (manager != null)
            {
                manager.SendReliable(writer.ToArray());
            }
        }

        public void SendReliable( byte[] buffer )
        {
            if (manager != null)
            {
                manager.SendReliable(buffer);
            }
        }

        /// <summary>
        /// Only the unreliable path has no per-player overload.
        /// </summary>
        public void SendUnReliable(byte[] buffer)
        {
            if (manager != null)
            {
                manager.SendUnReliable(buffer);
            }
        }



    }
}
