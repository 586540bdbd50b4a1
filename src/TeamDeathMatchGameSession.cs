/*
 * Team variant of the multiplayer session. It shows team win or fail text and starts the reboot
 * for both outcomes, reading a string from the fail message before raising the result.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Oblerio
{
    public class TeamDeathMatchGameSession : MultiplayerGameSession
    {
        protected override void OnWinMessage(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            StartCoroutine(Reboot());
            this.OnMatchResultExec("YOUR TEAM WIN THIS MATCH!!!", true);
        }

        protected override void OnFailMessage(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            StartCoroutine(Reboot());
            string name = reader.ReadString();
            OnMatchResultExec("YOUR TEAM FAIL THIS MATCH :(", false);
        }

        
    }
}
