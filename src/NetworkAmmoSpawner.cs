/*
 * Spawns networked ammo pickups at this spawner and gives ammo to the local player on pickup. On
 * joining a room it registers itself with its type, timeout and pose. Each remote spawn message
 * replaces the current items with one pickup read from the message and hooks that pickup's reset
 * event. The reset is sent back as a PickupReset carrying the pickup's UID. ReleaseObject unhooks
 * the event before the base releases the pickup.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Oblerio
{
    public class NetworkAmmoSpawner : NetworkSpawner<NetworkAmmoPickup>
    {
        public float Timeout = 0.0f;
        public int AmmoCount = 50;
        public int TeamID = -1;

        protected override RoomObjectType ObjectType { get { return RoomObjectType.Ammo; } }
        protected override string PrefabName { get { return "NetworkAmmoPickup"; } }

        protected override void Start()
        {
            base.Start();
            players.OnJoinedToRoom += OnJoinedToGame;
            FindObjectOfType<MultiplayerGameSession>().OnMatchResult += Session_OnMatchResult;
        }

        void OnJoinedToGame()
        {
            // The field order here is the registration format: type, timeout, position 1 unit
            // above the spawner, then Euler rotation.
            var writer = net.InitWriter(NetworkMessageType.RegisterSpawner);

            writer.Write(RoomObjectType.Ammo);
            writer.Write(Timeout);
            writer.Write(transform.position + Vector3.up);
            writer.Write(transform.rotation.eulerAngles);
            net.SendReliable(writer);
        }

        void Session_OnMatchResult(string arg1, bool arg2)
        {

        }

        protected override void OnRemoteSpawn(PlayerInfo pi,  NetworkMessageType type, TpsNetworkReader reader)
        {
            // Existing items are released before the new one is read and spawned.
            ReleaseItems();

            // Reads must follow the sender's order: owner id, position, then Euler rotation.
            var owner_id = reader.ReadInt32();
            var pos = reader.ReadVector3();
            var rot = reader.ReadVector3();

            Debug.Log("OnRemoteSpawn: " + gameObject.name + " |" + owner_id + " | " + pos.ToString() + " | " + rot.ToString());
            SpawnObject(owner_id, pos, rot).OnReset += Item_OnReset;
        }

        void Item_OnReset(BasePickup pickup)
        {
            var writer = net.InitWriter(NetworkMessageType.PickupReset);
            // The network identifies the reset pickup by its UID.
            writer.Write((pickup as NetworkPickup).net.UID);
            net.SendReliable(writer);            
        }

        protected override void ReleaseObject(NetworkAmmoPickup item)
        {
            // Unhooked first, so a released pickup no longer sends resets through this spawner.
            item.OnReset -= Item_OnReset;
            base.ReleaseObject(item);
        }

        void AddAmmo()
        {
            // Tops ammo up to AmmoCount rather than adding a fixed amount. With 30 held and
            // AmmoCount 50, this adds 20; with 90 held, nothing.
            var ammo = Mathf.Max(AmmoCount - local_player.Shoot.AmmoCount, 0);
            local_player.Shoot.AddAmmo(ammo);
            HudLogCanvas.Write("AMMO: +" + ammo, 2.0f);
        }

        protected override void OnPickupCommit(PlayerInfo pi, NetworkMessageType type,TpsNetworkReader reader)
        {
            base.OnPickupCommit(pi, type,reader);
            // Ammo goes to the local player after the base commit handling has run.
            AddAmmo();
        }
    }
}
