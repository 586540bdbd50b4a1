/*
 * Single-player pause menu that freezes game time, swaps the player camera for a menu camera and
 * shows its child UI. Awake hides the children and creates a camera spawner under the menu. Start
 * hooks the player body spawn and the input actions. Update listens for pause, back or Escape and
 * starts the toggle coroutine. A time_only toggle changes only GameTime.Scale and needs no player.
 */
using Oblerio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Oblerio
{
    public class PauseMenu : MonoBehaviour
    {
        public CameraSpawn CameraSpawnPrefab;

        protected bool in_pause = false;
        protected LocalPlayer player;
        protected PlayerInputAction pause_action;
        protected PlayerInputAction back_action;

        protected AlignMenuCamera AlignCamera;

        void Awake()
        {
            // Runs before the spawner is instantiated, so only children from the prefab are hidden
            // here; the spawner is deactivated separately below.
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.SetActive(false);

            var obj = Instantiate(CameraSpawnPrefab.gameObject);
            obj.transform.SetParent(transform, false);
            obj.SetActive(false);

            var spawn = obj.GetComponent<CameraSpawn>();
            spawn.OnSpawn(OnCameraSpawn);

            AlignCamera = GetComponent<AlignMenuCamera>();
            AlignCamera.enabled = false;
            AlignCamera.CameraSpawn = spawn;

        }

        void Start()
        {
            FindObjectOfType<PlayerBodySpawn>().OnSpawn(OnPlayerBodySpawned);
            pause_action = PlayerInput.GetAction("Pause");
            back_action = PlayerInput.GetAction("Back");
        }

        void OnCameraSpawn(PlayerCamera cam)
        {
            cam.transform.SetParent(transform, false);

            // A camera that arrives mid-pause shows at once; otherwise it stays hidden until the
            // next toggle.
            cam.gameObject.SetActive(in_pause);
        }

        void OnPlayerBodySpawned(Player player)
        {
            // The cast throws if the spawned body is not a LocalPlayer.
            this.player = (LocalPlayer)player;
        }


        void Update()
        {
            // Back only counts while paused, and Escape is ignored in the editor.
            if ((pause_action != null && pause_action.WasPressed) ||
               (in_pause && back_action != null && back_action.WasPressed) ||
               (!Application.isEditor && Input.GetKeyDown(KeyCode.Escape)))
            {
                Toggle(false);
            }
        }

        public void Toggle(bool time_only)
        {
            StartCoroutine(toggle(time_only));
        }

        protected virtual IEnumerator toggle(bool time_only)
        {
            float fade_speed = 9f;

            // Pause does nothing until the player has a body; time alone needs none.
            if (!time_only && player == null) yield break;
            // time_only calls flip in_pause too, so they share one on/off state with full toggles.
            in_pause = !in_pause;

            if (in_pause)
            {
                GameTime.Scale = 0;
                if (!time_only)
                {
                    player.Camera.gameObject.SetActive(false);
                    for (int i = 0; i < transform.childCount; i++)
                    {
                        transform.GetChild(i).gameObject.SetActive(true);
                    }
                    AlignCamera.enabled = true;
                }

                // Waits one frame after showing the menu before reset_pause_cam runs.
                yield return null;
                reset_pause_cam();
            }
            else
            {
                GameTime.Scale = 1;
                if (!time_only)
                {
                    for (int i = 0; i < transform.childCount; i++)
                    {
                        transform.GetChild(i).gameObject.SetActive(false);
                    }
                    AlignCamera.enabled = false;
                    player.Camera.gameObject.SetActive(true);
                }
            }

            yield return null;
        }

        protected void reset_pause_cam()
        {

        }



    }
}
