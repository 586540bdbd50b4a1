/*
 * Pause menu variant for multiplayer that never touches GameTime.Scale, so the game keeps running
 * while the menu is open. It only hides the player camera and cuts shooting and movement input,
 * and it ignores time_only.
 */
using Oblerio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Oblerio
{
    public class MultiplayerPauseMenu : PauseMenu
    {
        protected override IEnumerator toggle(bool time_only)
        {
            // Pause does nothing until the player has a body.
            if (player == null) yield break;
            in_pause = !in_pause;

            if (in_pause)
            {
                player.Camera.gameObject.SetActive(false);
                player.Shoot.enabled = false;
                player.Move.DisableInput();

                AlignCamera.enabled = true;

                for (int i = 0; i < transform.childCount; i++)
                    transform.GetChild(i).gameObject.SetActive(true);

                yield return null;
                reset_pause_cam();
            }
            else
            {
                for (int i = 0; i < transform.childCount; i++)
                    transform.GetChild(i).gameObject.SetActive(false);

                AlignCamera.enabled = false;
                player.Camera.gameObject.SetActive(true);
                player.Move.EnableInput();

                // Shooting comes back as a separate, later step, a tenth of a second of scaled
                // time after camera and movement return.
                yield return new WaitForSeconds(.1f);
                player.Shoot.enabled = true;
            }

        }

    }
}
