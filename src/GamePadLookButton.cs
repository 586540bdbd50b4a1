/*
 * A menu button that cycles the gamepad look mode and shows its name. Each time it is enabled it
 * waits a few frames. It then hides itself if no GamePadLook exists, or otherwise labels the
 * current mode.
 */
using Oblerio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class GamePadLookButton : MenuButton
    {
        public Text Text;
        private float time_to_init;

        void OnEnable()
        {
            StartCoroutine(Init());
        }

        IEnumerator Init()
        {
            // ждём, пока игровой контроллер не создастся
            yield return null;
            yield return null;
            yield return null;

            // After the three-frame wait, a missing GamePadLook leaves nothing to configure, so
            // the whole button is deactivated.
            var look = FindObjectOfType<GamePadLook>();
            if (look == null)
            {
                gameObject.SetActive(false);
                yield break;
            }

            UpdateText();
        }

        protected override void OnClick()
        {
           GamePadLook.ToggleSettings();
           UpdateText();
        }

        void UpdateText()
        {
            var mode = GamePadLook.GetSettings();
            // Any mode not listed here leaves the label as it was.
            switch (mode)
            {
                case GamePadLook.RotateMode.Raw: Text.text = "Smooth Rotation"; break;
                case GamePadLook.RotateMode.Constant: Text.text = "Fixed Speed Rotation"; break;
                case GamePadLook.RotateMode.Push: Text.text = "Push to Rotate"; break;
                case GamePadLook.RotateMode.Steps: Text.text = "Discrete Rotation"; break;
            }
        }

    }
}
