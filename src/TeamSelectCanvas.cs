/*
 * Lets the player pick a team by looking at buttons placed in the world. FixedUpdate casts a ray
 * from the camera and highlights the button it hits, and the Click action joins that button's team
 * or, for any other id, starts spectating. The canvas appears when the player joins a room and
 * hides after a choice. While it is shown and spectating is off, the camera drifts back to where
 * it spawned; leaving spectate shows the canvas again and moves the camera home over about half a
 * second.
 */
using UnityEngine;
using System.Collections;

namespace Oblerio
{
    public class TeamSelectCanvas : MonoBehaviour
    {
        Canvas canvas;
        PlayerCamera camera;
        TeamSelectButton active_button;
        PlayerInputAction click_action;
        PlayersManager players;
        SpectateManager spectate;

        public LayerMask ButtonsLayerMask;

        Vector3 original_camera_pos;
        /// <summary>
        /// Start runs as a coroutine, so the room-joined handler is attached one frame after the
        /// camera and canvas setup.
        /// </summary>
        IEnumerator Start()
        {
            click_action = PlayerInput.GetAction("Click");
            spectate = FindObjectOfType<SpectateManager>();

            FindObjectOfType<CameraSpawn>().OnSpawn(this.OnCameraSpawn);

            canvas = GetComponent<Canvas>();
            canvas.enabled = false;

            players = FindObjectOfType<PlayersManager>();

            yield return null;

            players.OnJoinedToRoom += this.OnJoinedToRoom;
        }

        void OnCameraSpawn(PlayerCamera cam)
        {
            camera = cam;
            // The spawn position is kept as the home the camera returns to.
            original_camera_pos = cam.transform.position;
        }

        void OnJoinedToRoom()
        {
            canvas.enabled = true;
        }

        void Update()
        {
            if (!canvas.enabled) return;

            if (click_action != null && click_action.WasPressed)
                OnClick();

            if (!spectate.enabled)
            {
                // Each frame the camera covers a share of the remaining distance, using unscaled
                // time so it still moves when the time scale is zero.
                camera.transform.position = Vector3.Lerp(camera.transform.position, original_camera_pos, Time.unscaledDeltaTime * 2f);
            }
        }

        void OnClick()
        {
            if (active_button != null)
            {
                if (active_button.TeamID == RoomObjectID.Team1 || active_button.TeamID == RoomObjectID.Team2)
                {
                    players.JoinTeam(active_button.TeamID);
                }
                else
                {
                    Spectate();
                }
                canvas.enabled = false;
            }
        }

        void FixedUpdate()
        {
            if (!canvas.enabled) return;

            RaycastHit hit;
            // Casts a ray from the camera's position along its look direction, up to 300 units,
            // against the buttons layer only.
            bool result = Physics.Raycast(this.camera.Position.position, this.camera.Direction.forward, out hit, 300f, ButtonsLayerMask.value);
            if(result)
            {
                var currnet_button = hit.collider.GetComponent<TeamSelectButton>();
                // Any collider on the buttons layer must carry a TeamSelectButton, since its Text
                // is used right away. The previous button turns black only when a different one is
                // hit.
                if (active_button != null && active_button != currnet_button)
                {
                    active_button.Text.color = Color.black;
                }

                active_button = currnet_button;

                active_button.Text.color = Color.white;
            }
            else if (active_button != null)
            {
                active_button.Text.color = Color.black;
                active_button = null;
            }
        }

        void Spectate()
        {
            spectate.Activate(SpectateOff);
        }

        void SpectateOff()
        {
            canvas.enabled = true;
            StartCoroutine(ReturnCameraToStartPosition());
        }

        IEnumerator ReturnCameraToStartPosition()
        {
            Vector3 source_pos = camera.transform.position;
            Vector3 target_pos = original_camera_pos;

            // i grows by twice the unscaled frame time, so the move takes about half a second; at
            // 60 frames per second that is about 30 steps.
            for (float i = 0f; i < 1f; i += Time.unscaledDeltaTime * 2f)
            {
                camera.transform.position = Vector3.Lerp(source_pos, target_pos, i);
                yield return null;
            }
        }
    }
}
