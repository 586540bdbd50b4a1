/*
 * Extends the game session for network play. It reports local deaths to other clients, hides
 * remote players' bodies when they die, and turns the server's win and fail messages into the
 * OnMatchResult event that result displays subscribe to. Message handlers are registered in Start,
 * after Awake has looked up the players table. On a result, Reboot plays the respawn sequence for
 * the local player and then spawns a death effect for each remote player in turn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System;

namespace Oblerio
{
    public class MultiplayerGameSession : GameSession
    {
        /// <summary>
        /// Invoked directly, so at least one subscriber must be attached before a win or fail
        /// message arrives. Its arguments are the message text and whether the local side won.
        /// </summary>
        public event Action<string, bool> OnMatchResult;
        protected PlayersManager Players;

        protected override void Awake()
        {
            base.Awake();

            Players = GetComponent<PlayersManager>();
        }

        protected virtual void Start()
        {
            net.AddMessageHandler(NetworkMessageType.PlayerDead, new MessageHandler(this.OnRemotePlayerDead));
            net.AddMessageHandler(NetworkMessageType.GameSessionWin, new MessageHandler(this.OnWinMessage));
            net.AddMessageHandler(NetworkMessageType.GameSessionFail, new MessageHandler(this.OnFailMessage));
        }

        protected override void OnPlayerDead(LocalPlayer player, int source_id)
        {
            base.OnPlayerDead(player, source_id);

            TpsNetworkWriter writer = net.InitWriter(NetworkMessageType.PlayerDead);
            // Writes this client's id and then the death position; OnRemotePlayerDead on other
            // clients reads them in the same order.
            writer.Write((net.manager as ServerNetworkManager).ClientID);
            writer.Write(player.transform.position + Vector3.up); // Для того чтобы не прилипли к Земле
            net.SendReliable(writer);
        }


        

        /// <summary>
        /// Unknown ids are ignored, so a death reported by a player not yet in the table shows no
        /// effect.
        /// </summary>
        protected virtual void OnRemotePlayerDead(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            int client_id = reader.ReadInt32();
            Vector3 player_pos = reader.ReadVector3();

            if (Players.Players.ContainsKey(client_id))
            {
                PlayerInfo info = Players.Players[client_id];
                info.PlayerBody.gameObject.SetActive(false);

                InstantiatePlayerDeathPrefab(player_pos, Quaternion.identity);
            }
        }

        protected virtual void OnWinMessage(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            StartCoroutine(Reboot());
            OnMatchResult("YOU WIN!!!", true);
        }

        protected virtual void OnFailMessage(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            StartCoroutine(Reboot());
            OnMatchResult("YOU FAIL", false);
        }

        /// <summary>
        /// Lets subclasses raise the event, since C# only allows an event to be invoked from inside
        /// its declaring class.
        /// </summary>
        protected virtual void OnMatchResultExec(string msg, bool win)
        {
            OnMatchResult(msg, win);
        }

        protected virtual IEnumerator Reboot()
        {
            var local_payer = FindObjectOfType<LocalPlayer>();
            // A spectator has no local player: only the remote players are hidden.
            if (local_payer != null)
                this.RespawnSequence.Exec(local_payer, RebootTimeout);

            // A running die-and-respawn coroutine is stopped so the reboot sequence takes over. If
            // none is running, a death effect spawns at the local player instead.
            if (DieAndRespawnCoroutine != null)
            {
                StopCoroutine(DieAndRespawnCoroutine);
                DieAndRespawnCoroutine = null;
            }
            else if (local_payer != null)
            {
                InstantiatePlayerDeathPrefab(local_payer.transform.position, Quaternion.identity);
            }

            // One wait object is reused for every step. With three remote players, the last death
            // effect appears about 0.2 seconds after the first.
            var wait = new WaitForSeconds(0.1f);
            foreach (var remote in Players.Players)
            {
                remote.Value.PlayerBody.gameObject.SetActive(false);
                InstantiatePlayerDeathPrefab(remote.Value.PlayerBody.transform.position, Quaternion.identity);
                yield return wait;
            }
        }
    }
}
