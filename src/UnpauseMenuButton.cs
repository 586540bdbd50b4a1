/*
 * Menu button that, while enabled, asks its parent PauseMenu to flip the full pause state, closing
 * an open menu.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class UnpauseMenuButton : MenuButton
    {
        public UnpauseMenuButton()
        {
        }

        protected override void OnClick()
        {
            if (!enabled) return;
            
            GetComponentInParent<PauseMenu>().Toggle(false);
        }
    }
}
