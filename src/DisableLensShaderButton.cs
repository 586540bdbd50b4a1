/*
 * A menu button that, while enabled, asks the PauseMenu above it to flip its full pause state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class DisableLensShaderButton : MenuButton
    {
        public DisableLensShaderButton()
        {
        }

        protected override void OnClick()
        {
            if (!enabled) return;
            
            GetComponentInParent<PauseMenu>().Toggle(false);
        }
    }
}
