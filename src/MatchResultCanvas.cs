/*
 * Shows the match result as a panel floating in front of the player camera. It hides itself at
 * start, subscribes to the session's result event, parents itself to the camera once the camera
 * spawns, and shows the win or fail panel for the session's reboot timeout.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Oblerio
{
    public class MatchResultCanvas : MonoBehaviour
    {
        public float Distance;
        public Image WinPanel;
        public Image FailPanel;
        public Text Text;

        LocalPlayer player;
        PlayerCamera camera;
        MultiplayerGameSession session;

        void Start()
        {
            Text.text = string.Empty;
            WinPanel.enabled = false;
            FailPanel.enabled = false;

            session = FindObjectOfType<MultiplayerGameSession>();
            session.OnMatchResult += this.OnMatchResult;

            FindObjectOfType<CameraSpawn>().OnSpawn(this.OnPlayerCameraSpawned);
        }

        void OnPlayerCameraSpawned(PlayerCamera camera)
        {
            this.camera = camera;

            // Parenting with worldPositionStays set to false, plus the local offset, places the
            // canvas Distance units straight ahead along the camera's direction.
            transform.SetParent(camera.Direction, false);
            transform.localPosition = new Vector3(0, 0, Distance);
        }

        void OnMatchResult(string message, bool win)
        {
            StartCoroutine(show(message, win));

        }

        /// <summary>
        /// Only the panel that matches win is toggled, so the other panel keeps its state. The text
        /// and panel clear after exactly RebootTimeout seconds.
        /// </summary>
        IEnumerator show(string message, bool win)
        {
            Text.text = message;
            if (win)
                WinPanel.enabled = true;
            else
                FailPanel.enabled = true;

            yield return new WaitForSeconds(session.RebootTimeout);

            Text.text = string.Empty;
            if (win)
                WinPanel.enabled = false;
            else
                FailPanel.enabled = false;
        }
    }
}
