/*
 * Shows a purchase prompt for one SKU and follows it through the store's purchase flow. Show fills
 * in the price and remembers the SKU and the caller's callback. While the menu is Ready, Update
 * starts StoreManager.Purchase on the Click action. PurchaseCallback or Cancel then closes the
 * menu and reports the outcome once. MenuState decides which of the three panels is visible. After
 * the app resumes from a pause, a counter and a short coroutine return the menu to Ready if no
 * result came back for the latest attempt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class PurchaseMenu : MonoBehaviour
    {
        static PurchaseMenu Instance;

        public enum MenuState
        {
            NotSupported,
            Ready,
            InProgress,
            Error
        }

        public Text TitleText;
        public Text PriceText;
        public Text PurchaseErrorText;

        public Transform BillingSupported;
        public Transform BillingNotSupported;
        public Transform PurchaseError;
        PlayerInputAction ok_action;
        PlayerInputAction cancel_action;

        StoreManager store;

        System.Action<bool> ShowCallback;
        PlayerCamera camera;

        string sku_str;

        /// <summary>
        /// Raised on every purchase attempt. StopPurchase compares it with the value captured on
        /// resume to tell whether a newer attempt has started.
        /// </summary>
        int purchase_counter = 0;

        Coroutine StopPurchaseCoroutine = null;

        MenuState state;

        void Start()
        {
            Instance = this;

            // The menu starts hidden. Instance is set first so that Show can still reach this
            // inactive object.
            gameObject.SetActive(false);

            store = FindObjectOfType<StoreManager>();
            if (store != null)
            {
                // The starting state comes from the store's billing readiness. With no
                // StoreManager in the scene, the state stays at its default value, NotSupported.
                store.OnBillingReady((bool supported) =>
                {
                    if (supported)
                    {
                        SetState(MenuState.Ready);
                    }
                    else
                    {
                        SetState(MenuState.NotSupported);
                    }
                });
            }

            ok_action = PlayerInput.GetAction("Click");
            cancel_action = PlayerInput.GetAction("Back");

            FindObjectOfType<CameraSpawn>().OnSpawn((PlayerCamera camera) =>
            {
                this.camera = camera;
            });
        }

        void Update()
        {
            // Cancel is accepted in every state except InProgress, so an attempt cannot be dropped
            // while the store is busy.
            if (state == MenuState.Error || state == MenuState.Ready || state == MenuState.NotSupported)
            {
                if (cancel_action.WasPressed)
                {
                    Cancel();
                }
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    Cancel();
                }
            }

            if (state == MenuState.Ready && ok_action.WasPressed && StoreManager.BillingSupported)
            {
                // The counter moves before the store call, so a StopPurchase started for an
                // earlier resume sees a mismatch and leaves this attempt alone.
                purchase_counter++;
                SetState(MenuState.InProgress);
                store.Purchase(sku_str, "My Payload", PurchaseCallback);
            }

            var target_position = camera.Position.position;
            target_position.z = transform.position.z;
            // Eases toward the camera on x and y while keeping its own depth. At 60 fps the factor
            // is about 0.083, so the menu closes roughly 8% of the gap each frame.
            transform.position = Vector3.Lerp(transform.position, target_position, Time.deltaTime * 5.0f);
        }

        /// <summary>
        /// ShowCallback is cleared after its single call, so one Show is never reported twice.
        /// </summary>
        void Cancel()
        {
            SetState(MenuState.Ready);
            sku_str = null;
            gameObject.SetActive(false);
            PurchaseError.gameObject.SetActive(false);

            if (ShowCallback != null)
            {
                ShowCallback(false);
                ShowCallback = null;
            }
        }

        void SetState(MenuState new_state)
        {
            this.state = new_state;
            switch (this.state)
            {
                case MenuState.Error:
                    BillingNotSupported.gameObject.SetActive(false);
                    BillingSupported.gameObject.SetActive(false);
                    PurchaseError.gameObject.SetActive(true);
                    break;
                case MenuState.InProgress:
                    BillingNotSupported.gameObject.SetActive(false);
                    BillingSupported.gameObject.SetActive(true);
                    PurchaseError.gameObject.SetActive(false);
                    break;
                case MenuState.NotSupported:
                    BillingNotSupported.gameObject.SetActive(true);
                    BillingSupported.gameObject.SetActive(false);
                    PurchaseError.gameObject.SetActive(false);
                    break;
                case MenuState.Ready:
                    BillingNotSupported.gameObject.SetActive(false);
                    BillingSupported.gameObject.SetActive(true);
                    PurchaseError.gameObject.SetActive(false);
                    break;
            }
        }

        void PurchaseCallback(bool success, string error)
        {
            Debug.Log("PurchaseCallback: " + success + " | " + this.purchase_counter);

            // A result has arrived, so the resume fallback is no longer needed and must not reset
            // the state later.
            if (StopPurchaseCoroutine != null)
            {
                Debug.Log("StopCoroutine(StopPurchaseCoroutine)");
                StopCoroutine(StopPurchaseCoroutine);
                StopPurchaseCoroutine = null;
            }

            // A non-empty error keeps the menu open in Error with the message shown. A null or
            // empty error closes the menu and passes success, which is false when the store flags
            // the purchase as invalid.
            if (!string.IsNullOrEmpty(error))
            {
                SetState(MenuState.Error);
                Instance.BillingSupported.gameObject.SetActive(false);
                PurchaseError.gameObject.SetActive(true);
                PurchaseErrorText.text = error;
            }
            else
            {
                SetState(MenuState.Ready);
                sku_str = null;
                gameObject.SetActive(false);

                if (ShowCallback != null)
                {
                    ShowCallback(success);
                    ShowCallback = null;
                }
            }
        }

        IEnumerator StopPurchase(int purchase_id)
        {
            yield return new WaitForSeconds(0.1f);

            StopPurchaseCoroutine = null;

            // Example: an attempt raises the counter to 3, and on resume this run captures 3. If
            // no result stops it within 0.1 s, the menu returns to Ready so the user can retry.
            if (purchase_counter == purchase_id)
            {
                Debug.Log("StopPurchaseCoroutine: purchase_counter == purchase_id");
                SetState(MenuState.Ready);
            }
            else
            {
                Debug.Log("StopPurchaseCoroutine: purchase_counter != purchase_id");
            }
        }

        void OnApplicationPause(bool is_paused)
        {
            Debug.Log("OnApplicationFocus: " + is_paused + " | " + purchase_counter);

            if (!is_paused)
            {
                if (StopPurchaseCoroutine != null)
                {
                    StopCoroutine(StopPurchaseCoroutine);
                }
                StopPurchaseCoroutine = StartCoroutine(StopPurchase(purchase_counter));
            }
        }

        public static void Show(string sku_str, System.Action<bool> callback)
        {
            if (Instance == null)
            {
                return;
            }

            Instance.gameObject.SetActive(true);

            var sku = Instance.store != null ? Instance.store.GetSkuInfo(sku_str) : null;

            // A price value of "0" is handled like missing SKU info or unsupported billing, and
            // the not-supported panel is shown.
            if (StoreManager.BillingSupported && sku != null && sku.PriceValue != "0")
            {
                Instance.PriceText.text = sku.Price;

                Instance.sku_str = sku_str;
                Instance.ShowCallback = callback;
            }
            else
            {
                Instance.BillingSupported.gameObject.SetActive(false);
                Instance.BillingNotSupported.gameObject.SetActive(true);
            }
        }
    }
}
