/*
 * Runs one team's capture-the-flag base on each client. It keeps its flag's home position, sends
 * pickup requests to the server, and attaches, drops or restores the flag in response to the
 * server's commit, reject, state, drop, return and delivery messages. Each base finds the other
 * base in Awake and reads that base's flag to detect a capture, so the scene needs two bases.
 * Local events also feed in: the flag's own pickup trigger, the local player's death (which drops
 * a carried flag and reports the position) and the session's match result (which sends the flag
 * home). The base's particle lifetime marks whether the flag is home (1) or away (0.1).
 */
using UnityEngine;
using System.Collections;

namespace Oblerio
{
    public class FlagBase : NetworkComponent
    {
        public RoomObjectID TeamID;
        public string FlagFX;
        public Flag Flag;
        public ParticleSystem BaseParticles;

        [HideInInspector]
        public Vector3 FlagPosition;

        /// <summary>
        /// The other team's base, chosen in Awake. A player of this team scores by carrying that
        /// base's flag home.
        /// </summary>
        FlagBase enemy_base;
        PlayersManager Players;

        protected override void Awake()
        {
            base.Awake();
            net.AddMessageHandler(NetworkMessageType.PickupCommit, new MessageHandler(this.OnPickupCommit));
            net.AddMessageHandler(NetworkMessageType.PickupReject, new MessageHandler(this.OnPickupReject));
            net.AddMessageHandler(NetworkMessageType.FlagState, new MessageHandler(this.OnFlagState));
            net.AddMessageHandler(NetworkMessageType.FlagDroped, new MessageHandler(this.OnFlagDroped));
            net.AddMessageHandler(NetworkMessageType.FlagReturned, new MessageHandler(this.OnFlagReturned));
            net.AddMessageHandler(NetworkMessageType.FlagDelivered, new MessageHandler(this.OnFlagDelivered));

            // Captured before the flag can move, so it serves as the home position that
            // RestoreFlag and the delivery effects use.
            FlagPosition = Flag.transform.position;
            Flag.OnPickup += this.Flag_OnPickup;

            Players = FindObjectOfType<PlayersManager>();

            PlayerBodySpawn.OnLocalPlayerSpawn(this.OnLocalPlayerSpawn);

            FindObjectOfType<MultiplayerGameSession>().OnMatchResult += this.Session_OnMatchResult;

            // This base takes whichever of the first two returned bases is not itself. With fewer
            // than two bases, the index of 1 throws.
            var bases = FindObjectsOfType<FlagBase>();
            if (bases[0] == this)
                enemy_base = bases[1];
            else
                enemy_base = bases[0];
        }


        void OnLocalPlayerSpawn(LocalPlayer player)
        {
            player.Health.OnPlayerDead += this.OnLocalPlayerDead;
        }

        void Session_OnMatchResult(string arg1, bool arg2)
        {
            RestoreFlag();
        }



        /// <summary>
        /// Only the carrier drops the flag. If the local player holding it dies, the flag drops one
        /// unit above the body, and the same point is sent so other clients place it in the same
        /// spot.
        /// </summary>
        void OnLocalPlayerDead(LocalPlayer player, int source_id)
        {
            if (Flag.FollowPlayer == player.transform)
            {
                Flag.Drop(player.transform.position + Vector3.up);

                TpsNetworkWriter writer = net.InitWriter(NetworkMessageType.FlagDroped);
                writer.Write(Flag.net.UID);
                writer.Write(player.transform.position + Vector3.up);
                net.SendReliable(writer);
            }
        }


        /// <summary>
        /// Raised by the flag itself on contact. It only sends a request; the flag stays put until
        /// the server answers with a commit or a reject.
        /// </summary>
        void Flag_OnPickup(Collider other)
        {
            var writer = net.InitWriter(NetworkMessageType.PickupRequest);
            writer.Write(Flag.net.UID);
            net.SendReliable(writer);
        }

        /// <summary>
        /// Only colliders tagged Player count, and a player with no team is ignored. Entering the
        /// enemy base while its flag waits sends a pickup request. Entering your own base while
        /// your flag is home and you carry the enemy flag is a capture: it is handled locally at
        /// once and then announced with FlagDelivered.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) 
                return;

            LocalPlayer player = other.GetComponent<LocalPlayer>();
            TeamPlayer team_player = other.GetComponent<TeamPlayer>();

            if (team_player.TeamID == RoomObjectID.None) return;

            if (team_player.TeamID != this.TeamID) /// Если вошли в зону фляга чужой команды
            {
                if (Flag.State == TheFlagState.Wait)
                {
                    Debug.Log("Pickup Request: " + gameObject.name);

                    var writer = net.InitWriter(NetworkMessageType.PickupRequest);
                    writer.Write(Flag.net.ID);
                    net.SendReliable(writer);
                }
            }
            else ///Если вошли в зону фляга Своей команды
            {
                if (Flag.State == TheFlagState.Wait && // Наш фляг ожидает доставки
                    enemy_base.Flag.FollowPlayer == player.transform) // С флагом врага зашел наш боец
                {
                    // The enemy flag goes home at once on the scoring client. Other clients do the
                    // same when FlagDelivered arrives.
                    enemy_base.Flag.Restore();
                    enemy_base.Flag.transform.position = enemy_base.FlagPosition;

                    enemy_base.BaseParticles.startLifetime = 1f;
                    PoolManager.Pool(enemy_base.FlagFX, FlagPosition, Quaternion.identity);
                    PoolManager.Pool(enemy_base.FlagFX, enemy_base.FlagPosition, Quaternion.identity);

                    SoundManager.Play("enemy_PatrolMech_ShootMissile", this.FlagPosition);

                    TpsNetworkWriter writer = net.InitWriter(NetworkMessageType.FlagDelivered);
                    writer.Write(enemy_base.Flag.net.UID);
                    net.SendReliable(writer);
                }
            }
        }


        /// <summary>
        /// The server granted the pickup to this client, so the flag follows the local player and
        /// the particles shorten to show it is away.
        /// </summary>
        void OnPickupCommit(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            Debug.Log("FlagBase.OnPickupCommit()");
            Flag.Attach(Players.LocalPlayer.transform);

            BaseParticles.startLifetime = 0.1f;
            PoolManager.Pool(FlagFX, Flag.transform.position, Quaternion.identity);
            SoundManager.Play("enemy_FlyingBuzzer_ElectricRecharge_old1", Flag.transform.position);
        }


        /// <summary>
        /// Another player won the pickup, and the message names that player's id. The flag attaches
        /// to their body only if the id is known, but the away effects play either way.
        /// </summary>
        void OnPickupReject(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            int uid = reader.ReadInt32();
            Debug.Log("FlagBase.OnPickupReject() " + uid);

            if (Players.Players.ContainsKey(uid))
            {
                PlayerInfo info = Players.Players[uid];
                Flag.Attach(info.PlayerBody.transform);
            }

            BaseParticles.startLifetime = 0.1f;
            PoolManager.Pool(FlagFX, Flag.transform.position, Quaternion.identity);
            SoundManager.Play("enemy_FlyingBuzzer_ElectricRecharge_old1", Flag.transform.position);
        }


        /// <summary>
        /// Syncs the flag's state. A dropped flag is followed in the message by its world position;
        /// any other state is followed by the carrier's id.
        /// </summary>
        void OnFlagState(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            int uid = reader.ReadInt32();
            TheFlagState state = (TheFlagState)reader.ReadByte();
            Flag.State = state;

            BaseParticles.startLifetime = 0.1f;

            if (state == TheFlagState.Droped)
            {
                Vector3 position = reader.ReadVector3();
                Flag.Drop(position);
            }
            else
            {
                int player_uid = reader.ReadInt32();
                // The carrier may not be in the players table yet, so attaching waits in a
                // coroutine.
                StartCoroutine(this.AttachFlagToRemotePlayer(player_uid));
            }
        }


        /// <summary>
        /// Polls every 0.1 seconds until the player id appears and never gives up, so an id that
        /// never arrives keeps the coroutine running.
        /// </summary>
        IEnumerator AttachFlagToRemotePlayer(int player_id)
        {
            while (!Players.Players.ContainsKey(player_id))
                yield return new WaitForSeconds(0.1f);

            PlayerInfo player = Players.Players[player_id];
            Flag.Attach(player.PlayerBody.transform);
        }


        /// <summary>
        /// The flag id is read first, then the position, which is applied to this base's flag.
        /// </summary>
        void OnFlagDroped(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            int flag_uid = reader.ReadInt32();
            Vector3 position = reader.ReadVector3();
            Flag.Drop(position);
        }


        /// <summary>
        /// Effects play at both the flag's current spot and its home before RestoreFlag moves it,
        /// so this order matters.
        /// </summary>
        void OnFlagReturned(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            int flag_id = reader.ReadInt32();
            Debug.Log("OnFlagReturned: " + flag_id);

            PoolManager.Pool(FlagFX, Flag.transform.position, Quaternion.identity);
            PoolManager.Pool(FlagFX, FlagPosition, Quaternion.identity);

            SoundManager.Play("enemy_FlyingBuzzer_ElectricRecharge_old1", Flag.transform.position);

            RestoreFlag();
        }


        /// <summary>
        /// Both bases receive this message, and the flag id picks which flag was captured. The
        /// sound plays at the home opposite the captured flag, effects play at both homes, and then
        /// that flag's base restores it. For example, if the id matches this base's flag, the enemy
        /// scored, so the sound plays at the enemy's home.
        /// </summary>
        void OnFlagDelivered(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            int flag_id = reader.ReadInt32();
            Debug.Log("OnFlagDelivered: " + flag_id);

            FlagBase delivered_base = null;

            if (Flag.net.UID == flag_id)
            {
                delivered_base = this;
                SoundManager.Play("enemy_PatrolMech_ShootMissile", this.enemy_base.FlagPosition);
            }
            else
            {
                delivered_base = this.enemy_base;
                SoundManager.Play("enemy_PatrolMech_ShootMissile", FlagPosition);
            }

            PoolManager.Pool(delivered_base.FlagFX, this.FlagPosition, Quaternion.identity);
            PoolManager.Pool(delivered_base.FlagFX, this.enemy_base.FlagPosition, Quaternion.identity);

            delivered_base.RestoreFlag();
        }

        /// <summary>
        /// Resets the flag's state, snaps it to its home position and sets the long particle
        /// lifetime that marks it as home.
        /// </summary>
        void RestoreFlag()
        {
            Flag.Restore();
            Flag.transform.position = FlagPosition;
            BaseParticles.startLifetime = 1f;
        }
    }
}
