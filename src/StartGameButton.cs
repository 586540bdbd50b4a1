/*
 * Menu button that loads a level, with optional locking and a paid path. OnStart picks one of
 * three looks: locked on GearVR, free with the level time shown, or paid with a price shown and
 * the button added to its VrMissionsMenu. A click loads the level directly when no purchase check
 * applies. Otherwise it asks the store whether VR missions are unlocked, then either loads the
 * level or opens the purchase menu. A successful purchase unlocks every paid button in the menu.
 */
using Oblerio;
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Oblerio
{
    public class StartGameButton : MenuButton
    {
        public string Level;

        public string SKU;

        public bool Blocked = false;
        public bool BlockedOnGearVR = false;

        protected StoreManager store;
        private VrMissionsMenu menu;



        protected override void OnStart()
        {
            if (PlatformInfo.IsGearVR && BlockedOnGearVR)
            {
                EnableElement("BlockedImage", true);
                EnableElement("Price", false);
                EnableElement("Time", true);
                SetText("Time", "LOCKED");
                // Blocked makes OnClick ignore every click, and store stays null on this path.
                Blocked = true;
            }
            else
            {
                store = UnityEngine.Object.FindObjectOfType<StoreManager>();

                SetText("Time", MissionTimer.GetLevelTimeString(Level, String.Empty));
                EnableElement("BlockedImage", false);
                
                // With no SKU or no store, the level is treated as free.
                if (String.IsNullOrEmpty(SKU) || store == null)
                {
                    EnableElement("Time", true);
                    EnableElement("Price", false);
                }
                else
                {
                    EnableElement("Time", false);
                    EnableElement("Price", true);

                    store.OnBillingReady(OnBillingReady);

                    // Paid buttons need a VrMissionsMenu above them. menu is set only here, which
                    // is also the only path on which PurchaseMenuCallback can later run.
                    menu = GetComponentInParent<VrMissionsMenu>();
                    menu.PaidButtons.Add(this);
                }
            }
        }

        private void OnBillingReady(bool supported)
        {
            if (!supported)
            {
                // Without billing, the price shows only a dollar sign and the time is hidden.
                SetText("Price", "$");
                EnableElement("Time", false);

                return;
            }

            IsBuyed(is_buyed =>
            {
                if (!is_buyed)
                {
                    var info = store.GetSkuInfo(SKU);
                    
                    EnableElement("Time", false);
                }
                else
                {
                    SetText("Price", String.Empty);
                    EnableElement("Time", true);
                }

            });

        }

        protected override void OnClick()
        {
            if (!enabled || Blocked) return;

            // Editor and non-mobile builds skip the purchase check entirely.
            if (store == null || String.IsNullOrEmpty(SKU) || Application.isEditor || !Application.isMobilePlatform)
            {
                OpenLevel();
            }
            else IsBuyed(is_buyed =>
            {
                if (is_buyed)
                {
                    OpenLevel();
                }
                else
                {
                    PurchaseMenu.Show(SKU, PurchaseMenuCallback);
                }

            });
        }

        private void OpenLevel()
        {
            // Disabling the button makes later clicks return early, so the level loads only once.
            enabled = false;

            MusicManager.Stop();
            SoundManager.Play("Click_Heavy_00");

            var pause = GetComponentInParent<PauseMenu>();
            // A time_only toggle changes game time without touching the pause UI.
            if (pause != null)
                pause.Toggle(true);

            AnalyticsApi.LogEvent(gameObject.name, "level.load", "name", Level);

            // The scene changes only when the fade-out finishes.
            Fade.FadeOut(OpenLevel2);
        }

        private void OpenLevel2()
        {
            Game.ChangeScene(Level);
        }


        void PurchaseMenuCallback(bool success)
        {           
            if (success)
            {
                foreach(var but in menu.PaidButtons)
                {
                    but.UnlockPaidButton();
                }
            }
        }


        /// <summary>
        /// The store check takes no SKU, so one answer covers every paid button.
        /// </summary>
        void IsBuyed(Action<bool> callback)
        {
            store.IsVrMissionsUnlocked(callback);
        }


        public void UnlockPaidButton()
        {
            EnableElement("Time", true);
            SetText("Time", "NEW");
            SetText("Price", String.Empty);
        }


    }
}
