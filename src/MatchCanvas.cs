/*
 * Shows the match clock and the two team scores. After waiting one frame, it hides itself on
 * mobile platforms; elsewhere it subscribes to the CaptureTheFlagGameSession in the scene for
 * score and result updates. StartMatch runs a once-a-second countdown coroutine, while StopMatch
 * and AddTime overwrite the remaining time from outside and redraw it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Oblerio
{
    public class MatchCanvas : MonoBehaviour
    {
        public Text TimeText;
        public Text RedText;
        public Text BlueText;

        Coroutine time_coroutine;
        float time;

        IEnumerator Start()
        {
            yield return null;

            if (Application.isMobilePlatform)
            {
                gameObject.SetActive(false);
            }
            else
            {
                CaptureTheFlagGameSession session = FindObjectOfType<CaptureTheFlagGameSession>();
                session.OnScoresUpdated += OnScoresUpdated;
                session.OnMatchResult += OnMatchResult;
            }
        }

        public void StartMatch(float time)
        {
            this.time = time;
            time_coroutine = StartCoroutine(TimeCoroutine());
        }

        public void StopMatch(float time)
        {
            this.time = time;
            UpdateTimeText();
            StopCoroutine(time_coroutine);
            time_coroutine = null;
        }
        
        public void AddTime(float time)
        {
            this.time = time;
            UpdateTimeText();
        }

        void UpdateTimeText()
        {
            // Negative remaining time is drawn as zero.
            TimeText.text = GameTime.Format(time > 0 ? time : 0);
        }

        IEnumerator TimeCoroutine()
        {
            WaitForSeconds sec = new WaitForSeconds(1);

            // Each pass draws the time before the one-second wait and subtracts one after it, so a
            // start value of 90 shows 90, then 89, and so on.
            while (enabled)
            {
                UpdateTimeText();
                yield return sec;
                time--;
            }

            UpdateTimeText();
        }

        void OnScoresUpdated(RoomObjectID team_id, int score)
        {
            switch (team_id)
            {
                // Scores below ten get a leading zero: 7 shows as "07", 12 as "12".
                case RoomObjectID.Team1: RedText.text = score < 10 ? "0" + score : score.ToString(); break;
                case RoomObjectID.Team2: BlueText.text = score < 10 ? "0" + score : score.ToString(); break;
            }
        }

        void OnMatchResult(string message, bool win)
        {
            StopCoroutine(time_coroutine);
            time_coroutine = null;
            Invoke("ResetText", 1f);
        }

        void ResetText()
        {
        }
    }
}
