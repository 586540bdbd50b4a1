/*
 * Base for the network transport. It declares reliable and unreliable sends to everyone or to one
 * player, lets subclasses raise connection and disconnection events, and keeps a table of network
 * objects keyed by UID.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using System;

namespace Oblerio
{
    public abstract class NetworkManager : MonoBehaviour
    {
        public event Action<NetworkManager, PlayerInfo> OnConnection;
        public event Action<NetworkManager, PlayerInfo> OnDisconnection;

        protected Dictionary<int, NetworkObject> NetworkObjects = new Dictionary<int, NetworkObject>();

        /// <summary>
        /// Subclasses call these helpers to raise the events; they do nothing when no one is
        /// subscribed.
        /// </summary>
        protected void ExecOnConnection(PlayerInfo info)
        {
            if (OnConnection != null)
            {
                OnConnection(this, info);
            }
        }

        protected void ExecOnDisconnection(PlayerInfo info)
        {
            if (OnDisconnection != null)
            {
                OnDisconnection(this, info);
            }
        }


        public abstract void SendReliable(byte[] data);
        public abstract void SendUnReliable(byte[] data);

        public abstract void SendReliable(PlayerInfo pi, byte[] data);
        public abstract void SendUnReliable(PlayerInfo pi, byte[] data);

        /// <summary>
        /// A duplicate UID is ignored, so the first object registered under a UID keeps the slot
        /// until it is removed.
        /// </summary>
        public virtual void AddNetworkObject(NetworkObject obj)
        {
            if (!NetworkObjects.ContainsKey(obj.UID))
            {
                NetworkObjects.Add(obj.UID, obj);
            }
        }

        /// <summary>
        /// Removes the entry only when it is this object, so a duplicate UID leaves the registered one.
        /// </summary>
        public virtual void RemoveNetworkObject(NetworkObject obj)
        {
            if (NetworkObjects.ContainsKey(obj.UID) && NetworkObjects[obj.UID] == obj)
            {
                NetworkObjects.Remove(obj.UID);
            }
        }
    }
}
