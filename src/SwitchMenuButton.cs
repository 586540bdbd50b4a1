/*
 * Swaps one menu for another and plays a forward or a back click sound.
 */
using Oblerio;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class SwitchMenuButton : MenuButton
    {
        public GameObject OpenMenu;
        public GameObject CloseMenu;
        public bool IsForward = true;

        protected override void OnClick()
        {
            var player_camera = FindObjectOfType<PlayerCamera>();
            if (player_camera != null)
            {
                // Recentres the player camera on X and Y while keeping its depth.
                player_camera.transform.position = new Vector3(0, 0, player_camera.transform.position.z);
            }

            CloseMenu.SetActive(false);
            OpenMenu.SetActive(true);

            if (IsForward)
            {
                SoundManager.Play("Click_Electronic_10");
            }
            else
            {
                SoundManager.Play("Click_Electronic_11");
            }
        }
    }
}
