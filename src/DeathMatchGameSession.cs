/*
 * Turns the server's win and fail messages in a free-for-all match into result text on screen. It
 * starts the reboot coroutine before raising the result, so the result display and the reboot run
 * together.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Oblerio
{
    public class DeathMatchGameSession : MultiplayerGameSession
    {
        protected override void OnWinMessage(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            StartCoroutine(Reboot());
            this.OnMatchResultExec("YOU WIN THIS MATCH!!!", true);
        }

        protected override void OnFailMessage(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            // The fail message carries the winner's player id. When that id is not in the players
            // table, the generic fail text is shown instead of a name.
            int uid = reader.ReadInt32();

            StartCoroutine(Reboot());
            if (Players.Players.ContainsKey(uid))
            {
                PlayerInfo info = Players.Players[uid];
                OnMatchResultExec("WINNER:\n" + info.Name, false);
            }
            else
            {
                OnMatchResultExec("YOU FAIL THIS MATCH", false);
            }
        }
    }
}
