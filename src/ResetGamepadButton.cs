/*
 * Clears and saves the current gamepad mapping, flags a recalibration in session data, then
 * behaves as a StartGameButton.
 */
using Oblerio;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class ResetGamepadButton : StartGameButton
    {
        protected override void OnClick()
        {
            GamepadMapping.ResetCurrentJoy();
            GamepadMapping.Save();
            SessionState.Data["GamepadRecalibration"] = new JSONData(true);
            base.OnClick();
        }
    }
}
