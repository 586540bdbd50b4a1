/*
 * Displays one team's score from the capture-the-flag session, padded to two digits, and resets it
 * to 00 one second after a match result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class TeamScoreCanvas : MonoBehaviour
    {
        public RoomObjectID TeamID;
        public Text Text;

        void Start()
        {
            var session = FindObjectOfType<CaptureTheFlagGameSession>();
            session.OnScoresUpdated += this.OnScoresUpdated;
            session.OnMatchResult += this.OnMatchResult;
        }

        void OnScoresUpdated(RoomObjectID team_id, int score)
        {
            if (team_id == TeamID)
            {
                // For example, a score of 7 shows as 07 and a score of 12 as 12.
                Text.text = score < 10 ? "0"+score : score.ToString();
            }
        }

        void OnMatchResult(string message, bool win)
        {
            // ResetText is called by name, so renaming that method stops the delayed reset.
            Invoke("ResetText", 1f);
        }

        void ResetText()
        {
            Text.text = "00";
        }
    }
}
