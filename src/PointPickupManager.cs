/*
 * Spawns a point pickup where the local player dies, announces it to other clients, and shows the
 * score that the server's commit message carries.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Oblerio
{
    public class PointPickupManager : NetworkSpawner<NetworkPointPickup>
    {
        protected override string PrefabName { get { return "NetworkPointPickup"; } }
        protected override RoomObjectType ObjectType { get { return RoomObjectType.Point; } }

        protected override void OnLocalPlayerSpawn(LocalPlayer player)
        {
            base.OnLocalPlayerSpawn(player);
            player.Health.OnPlayerDead += this.OnPlayerDead;
        }

        public void OnPlayerDead(LocalPlayer player, int source_id)
        {
            // The pickup is created locally with UID -1, then announced to everyone.
            var point = SpawnObject(-1, player.transform.position + Vector3.up, Quaternion.identity.eulerAngles);
            SendSpawnMessage(null, point);
        }

        protected override void OnPickupCommit(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader, int item_uid)
        {
            base.OnPickupCommit(pi, type, reader, item_uid);

            // After the item UID, the commit carries two integers, shown as "SCORE: a/b".
            int point = reader.ReadInt32();
            int points = reader.ReadInt32();
            HudLogCanvas.Write("SCORE: " + point + "/" + points, 4f);
        }
    }
}
