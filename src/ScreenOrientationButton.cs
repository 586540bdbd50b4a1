/*
 * Menu button that flips the landscape orientation and labels the current one; on GearVR it is
 * hidden instead.
 */
using Oblerio;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class ScreenOrientationButton : MenuButton
    {
        public Text Text;

        protected override void OnStart()
        {
            if (PlatformInfo.IsGearVR) {
                gameObject.SetActive(false);
            } else {
                UpdateText();
            }
        }

        void UpdateText()
        {
            // Every orientation other than LandscapeLeft, portrait included, shows Landscape
            // Right.
            Text.text = Screen.orientation == ScreenOrientation.LandscapeLeft ? "Landscape Left" : "Landscape Right";
        }

        protected override void OnClick()
        {
            GameScreenOrientation.Toggle();
            UpdateText();
        }
    }
}
