/*
 * Generic network spawner for pooled pickups of type T. It takes items from the pool by UID,
 * tracks them in Items, and asks the server for a pickup when one is touched. Server messages
 * drive the rest: SpawnObject messages create items on other clients, and commit or reject
 * messages release the item by UID. Subclasses supply the prefab name and object type, and can
 * read extra commit data through the overload that receives the UID already read. Disabling the
 * spawner releases every item it still holds.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Oblerio
{
    public class NetworkSpawner<T> : NetworkComponent where T : NetworkPickup
    {
        public string SpawnSound;

        protected LocalPlayer local_player;
        protected ServerNetworkManager server;
        protected PlayersManager players;
        /// <summary>
        /// Active items keyed by network UID; an item is added when spawned and removed in
        /// ReleaseObject.
        /// </summary>
        protected Dictionary<int, T> Items = new Dictionary<int, T>();

        protected virtual RoomObjectType ObjectType { get { return RoomObjectType.None; } }
        protected virtual string PrefabName { get { return string.Empty; } }

        protected virtual void Start()
        {
            server = FindObjectOfType<ServerNetworkManager>();
            players = FindObjectOfType<PlayersManager>();

            net.AddMessageHandler(NetworkMessageType.SpawnObject, new MessageHandler(this.OnRemoteSpawn));
            net.AddMessageHandler(NetworkMessageType.PickupCommit, new MessageHandler(this.OnPickupCommit));
            net.AddMessageHandler(NetworkMessageType.PickupReject, new MessageHandler(this.OnPickupReject));

            PlayerBodySpawn.OnLocalPlayerSpawn(this.OnLocalPlayerSpawn);
        }

        protected virtual void OnLocalPlayerSpawn(LocalPlayer player)
        {
            local_player = player;
        }

        protected virtual void OnDisable()
        {
            ReleaseItems();
        }

        protected virtual void ReleaseItems()
        {
            // The values are copied first because ReleaseObject removes entries, and changing a
            // dictionary while enumerating it throws.
            T[] array = new T[Items.Count];
            Items.Values.CopyTo(array, 0);

            foreach (T item in array)
            {
                ReleaseObject(item);
            }
        }

        protected virtual void ReleaseObject(T item)
        {
            if (Items.ContainsKey(item.net.UID))
            {
                Items.Remove(item.net.UID);
            }
            item.OnPickuped -= OnPickuped;
            item.Release();
        }

        protected virtual void OnPickuped(BasePickup pickup)
        {
            // Unsubscribing before the request is sent keeps a second touch from sending another
            // request for the same item.
            pickup.OnPickuped -= OnPickuped;

            TpsNetworkWriter writer = net.InitWriter(NetworkMessageType.PickupRequest);
            writer.Write((pickup as NetworkPickup).net.UID);
            net.SendReliable(writer);
        }

        protected virtual T SpawnObject(int uid, Vector3 pos, Vector3 rot)
        {
            var obj = PoolManager.Pool(PrefabName) as T;
            obj.OnPickuped += this.OnPickuped;
            obj.net.UID = uid;
            obj.Activate(pos, Quaternion.Euler(rot));

            // Dictionary.Add throws on a UID already present, so each live item needs a distinct
            // UID.
            Items.Add(obj.net.UID, obj);

            SoundManager.Play(SpawnSound, transform.position);

            NetworkPhysicsBox box = obj.GetComponent<NetworkPhysicsBox>();
            if (box != null)
                box.SetRemoteState(pos, rot);

            return obj;
        }

        /// <summary>
        /// A null player sends to everyone; otherwise the writer targets that one player.
        /// </summary>
        protected virtual void SendSpawnMessage(PlayerInfo pi, NetworkPickup item)
        {
            TpsNetworkWriter writer = null;
            if (pi == null)
                writer = net.InitWriter(NetworkMessageType.SpawnObject);
            else
                writer = net.InitDirectWriter(NetworkMessageType.SpawnObject, pi);

            // Written in this order: client id, object type, UID, position.
            writer.Write(server.ClientID);
            writer.Write(ObjectType);
            writer.Write(item.net.UID);
            writer.Write(item.transform.position);

            net.SendReliable(writer);
        }

        protected virtual void OnRemoteSpawn(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            RoomObjectType object_type = reader.ReadSpawnedType();
            int object_uid = reader.ReadInt32();
            Vector3 object_pos = reader.ReadVector3();

            // The rotation comes from the spawner's own transform, because the message carries
            // only a position.
            SpawnObject(object_uid, object_pos, transform.rotation.eulerAngles);
        }

        protected virtual void OnPickupCommit(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            int item_uid = reader.ReadInt32();
            // The UID is read here so that overriding subclasses can read further fields after the
            // base handling.
            OnPickupCommit(pi, type, reader, item_uid);
        }

        protected virtual void OnPickupCommit(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader, int item_uid)
        {
            if (Items.ContainsKey(item_uid))
            {
                T item = Items[item_uid];

                ReleaseObject(item);
            }
        }

        protected virtual void OnPickupReject(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            int object_uid = reader.ReadInt32();

            // A reject also releases the local copy and plays the item's sound where it stood.
            if (Items.ContainsKey(object_uid))
            {
                var item = Items[object_uid];

                ReleaseObject(item);

                SoundManager.Play(item.SoundName, item.transform.position);
            }
        }
    }
}
