/*
 * Implements StoreManager on top of OpenIAB. OnEnable and OnDisable attach and detach handlers for
 * OpenIAB's static events, and Start initialises the plugin. A billing-supported event leads to an
 * inventory query; a successful query caches the Inventory and releases the base class's ready
 * callbacks, while a failed one retries every 3 seconds. Purchase holds one pending callback,
 * opens the store after a short delay, and answers the callback from the success or failure event.
 * Ownership checks read the cached Inventory, and every step is reported through AnalyticsApi.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

using OnePF;

namespace Oblerio
{
    public class StoreManagerOpenIAB : StoreManager
    {
        Inventory Inventory;
        /// <summary>
        /// Device serials on which a Google Play purchase with no order id still counts as valid.
        /// </summary>
        List<string> serials;

        Action<bool, string> PurchaseCallback;

        /// <summary>
        /// Runs when Unity creates the component, so the list is filled before any purchase event
        /// can read it.
        /// </summary>
        public StoreManagerOpenIAB()
        {
            serials = new List<string>();
            serials.Add("NX510J");
            serials.Add("9885a6304f30544534");
        }

        public override bool IsBuyed(string sku)
        {
            // Until the first successful inventory query, nothing counts as owned.
            if (Inventory == null)
            {
                Debug.Log("StoreManagerOpenIAB.IsBuyed | " + sku + " | Inventory == null");
                return false;
            }

            var purchase = Inventory.GetPurchase(sku);
            if (purchase == null)
            {
                Debug.Log("StoreManagerOpenIAB.IsBuyed | " + sku + " | purchase == null");
                return false;
            }

            // An owned purchase must also pass IsValid, so a Google Play purchase with a malformed
            // order id reads as not bought.
            return IsValid(purchase);
        }

        bool IsValid(Purchase purchase)
        {
            if (purchase == null)
            {
                return false;
            }

            // Only Google Play builds are checked. Every other build type accepts any non-null
            // purchase.
            switch (PlatformInfo.BuildType)
            {
                case BuildType.GooglePlay:
                    Debug.Log("StoreManagerOpenIAB.IsValid | " + purchase.OriginalJson);
                    // An empty order id passes only on a device whose DeviceInfo.SERIAL is in
                    // serials.
                    if (string.IsNullOrEmpty(purchase.OrderId))
                    {
                        return serials.Contains(DeviceInfo.SERIAL);
                    }
                    else if (purchase.OrderId.Length != 24)
                    {
                        return false;
                    }
                    else
                    {
                        // An id of exactly 24 characters must start with "GPA.". The length check
                        // comes first, so Substring(0, 4) cannot run past the end.
                        return purchase.OrderId.Substring(0, 4) == "GPA.";
                    }
            }
            return true;
        }

        public override SkuInfo GetSkuInfo(string sku_str)
        {
            // Returns null until an inventory exists, or when the store has no details for the
            // SKU. PurchaseMenu then shows its not-supported panel.
            if (Inventory == null)
            {
                return null;
            }

            var sku_details = Inventory.GetSkuDetails(sku_str);
            if (sku_details == null)
            {
                return null;
            }

            return new SkuInfo()
            {
                SKU = sku_str,
                Description = sku_details.Description,
                Price = sku_details.Price,
                PriceValue = sku_details.PriceValue
            };
        }

        void OnEnable()
        {
            // Handlers are attached only while the component is enabled, so a disabled or
            // destroyed manager stops reacting to the plugin's static events.
            OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
            OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
            OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
            OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
            OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
            OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
            OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
        }

        void OnDisable()
        {
            OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
            OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
            OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
            OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
            OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
            OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
            OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
            OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
        }

        void Start()
        {
            // Initialisation runs in Start, after OnEnable has attached the handlers, so the first
            // billing event is caught.
            init_open_iab();
        }

        void init_open_iab()
        {
            // map skus:
            foreach (var sku in StoreManager.SKUs)
            {
                // The mapping matches ConsumeAll: Google, Amazon, iOS and WP8 reuse the SKU id,
                // and Samsung gets it with the prefix shown.
                OpenIAB.mapSku(sku, OpenIAB_Android.STORE_GOOGLE, sku);
                OpenIAB.mapSku(sku, OpenIAB_Android.STORE_AMAZON, sku);
                OpenIAB.mapSku(sku, OpenIAB_Android.STORE_SAMSUNG, "SAMSUNG_ITEM_GROUP_ID/" + sku);
                OpenIAB.mapSku(sku, OpenIAB_iOS.STORE, sku);
                OpenIAB.mapSku(sku, OpenIAB_WP8.STORE, sku);
            }

            var options = new Options();
            // Disable checking inventory as some stores (such as SamsungApps) check inventory on seupt
            options.checkInventory = false;
            // Override default inventory check timeout
            // checkInventory must be true
            options.checkInventoryTimeoutMs = 20000;
            // Override default store discovery timeout
            // discoveryTimeoutMs must be > 0
            options.discoveryTimeoutMs = 10000;
            // Verify purchase signatures for every store that has a key in storeKeys
            options.verifyMode = OptionsVerifyMode.VERIFY_ONLY_KNOWN;
            // Set store priority order
            options.prefferedStoreNames = new[] { OpenIAB_Android.STORE_GOOGLE };

            // Set preferred store search strategy
            options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;

            // Add android store key
            var storeKeys = new Dictionary<string, string>();
            storeKeys.Add(OpenIAB_Android.STORE_GOOGLE, "GOOGLE_PLAY_LICENSE_KEY_PLACEHOLDER");
            options.storeKeys = storeKeys;

            OpenIAB.init(options);
        }


        void billingSupportedEvent()
        {
            AnalyticsApi.LogEvent(gameObject.name, "oiab.billingSupported");
            // Readiness is not reported yet. It waits for the inventory query, so IsBuyed and
            // GetSkuInfo have data when the callbacks run.
            OpenIAB.queryInventory(StoreManager.SKUs);
        }

        void billingNotSupportedEvent(string error)
        {
            AnalyticsApi.LogEvent(gameObject.name, "oiab.billingNotSupported", "error", error);
            // This outcome is final: the ready callbacks get false and no retry is scheduled.
            ExecOnBillingReadyCallbacks(false);
        }

        /// <summary>
        /// Called by name through Invoke, so renaming it breaks the retries below.
        /// </summary>
        void requeryInventory()
        {
            OpenIAB.queryInventory(StoreManager.SKUs);
        }

        void queryInventorySucceededEvent(Inventory inventory)
        {
            if (inventory != null)
            {
                // The new inventory replaces the cached one, which is how a purchase refresh
                // reaches IsBuyed.
                Inventory = inventory;

                foreach (var sku in Inventory.GetAllOwnedSkus())
                {
                    Debug.Log(sku + " | true");
                }

                foreach (var purchase in Inventory.GetAllPurchases())
                {
                    Debug.Log(purchase.Sku + " - " + purchase.OrderId);
                }

                AnalyticsApi.LogEvent(gameObject.name, "oiab.queryInventorySucceeded", InventoryToJSON(inventory));
                // Sets the static BillingReady and BillingSupported flags and runs the queued
                // callbacks. On later successful queries the list is empty, so only the flags are
                // written again.
                ExecOnBillingReadyCallbacks(true);
            }
            else
            {
                AnalyticsApi.LogEvent(gameObject.name, "oiab.queryInventorySucceeded", "inventory", "NULL");
                // A null inventory is retried after 3 seconds without reporting readiness, so
                // waiting callers keep waiting.
                Invoke("requeryInventory", 3.0f);
            }
        }

        void queryInventoryFailedEvent(string error)
        {
            AnalyticsApi.LogEvent(gameObject.name, "oiab.queryInventoryFailed", "error", error);
            // A failed query is retried every 3 seconds with no limit, and BillingReady stays
            // false in the meantime.
            Invoke("requeryInventory", 3.0f);
        }

        void consumePurchaseSucceededEvent(Purchase purchase)
        {
            AnalyticsApi.LogEvent(gameObject.name, "oiab.consumePurchaseSucceeded", PurchaseToJSON(purchase));
        }

        void consumePurchaseFailedEvent(string error)
        {
            AnalyticsApi.LogEvent(gameObject.name, "oiab.consumePurchaseFailed", "error", error);
        }

        public override void Purchase(string sku, string payload, Action<bool, string> callback)
        {
            AnalyticsApi.LogEvent(gameObject.name, "oiab.purchase", new string[] { "sku", sku, "payload", payload });
            // Only one callback is held. A second Purchase before the first result replaces it,
            // and the first caller is never answered.
            PurchaseCallback = callback;
            StartCoroutine(Purchase(sku, payload));
        }

        IEnumerator Purchase(string sku, string payload)
        {
            Debug.Log("StoreManagerOpenIAB.Purchase(1) | " + sku);

            // The store opens 0.5 s later from a coroutine, so Purchase returns to the caller at
            // once.
            yield return new WaitForSeconds(0.5f);

            OpenIAB.purchaseProduct(sku, payload);

            Debug.Log("StoreManagerOpenIAB.Purchase(2) | " + sku);
        }

        void purchaseSucceededEvent(Purchase purchase)
        {
            Debug.Log("StoreManagerOpenIAB.purchaseSucceededEvent | " + purchase.Sku + " | " + purchase.OrderId);

            var param = new JSONClass();
            param["device"] = DeviceInfo.Value;
            param["purchase"] = PurchaseToJSON(purchase);
            AnalyticsApi.LogEvent(gameObject.name, "oiab.purchaseSucceeded", (JSONNode)param);

            // Queries the inventory again so that IsBuyed sees the new purchase once that query
            // succeeds.
            OpenIAB.queryInventory(StoreManager.SKUs);

            // A purchase that fails IsValid is logged as BlockPurchase and reported as false with
            // no error, which PurchaseMenu handles by closing rather than showing an error.
            bool purchase_valid = IsValid(purchase);
            if (!purchase_valid)
            {
                AnalyticsApi.LogEvent(gameObject.name, "BlockPurchase", "sku", purchase.Sku, "purchase", purchase.OrderId);
            }

            // The callback is cleared after one use, so any later success or failure event finds
            // nothing to call.
            if (PurchaseCallback != null)
            {
                PurchaseCallback(purchase_valid, null);
                PurchaseCallback = null;
            }
        }

        void purchaseFailedEvent(int errorCode, string errorMessage)
        {
            Debug.Log("StoreManagerOpenIAB.purchaseFailedEvent | " + errorCode + " | " + errorMessage);

            AnalyticsApi.LogEvent(gameObject.name, "oiab.purchaseFailed", "errorCode", errorCode.ToString(), "errorMessage", errorMessage);

            if (PurchaseCallback != null)
            {
                // The store's message is passed as the error, which keeps PurchaseMenu open in its
                // Error state. An empty message would close the menu instead.
                PurchaseCallback(false, errorMessage);
                PurchaseCallback = null;
            }
        }

        /// <summary>
        /// Flattens a Purchase into string fields for analytics. PurchaseTime and PurchaseState are
        /// converted through ToString.
        /// </summary>
        public static JSONNode PurchaseToJSON(Purchase purchase)
        {
            var json_purchase = new JSONClass();
            json_purchase["ItemType"] = purchase.ItemType;
            json_purchase["OrderId"] = purchase.OrderId;
            json_purchase["PackageName"] = purchase.PackageName;
            json_purchase["Sku"] = purchase.Sku;
            json_purchase["PurchaseTime"] = purchase.PurchaseTime.ToString();
            json_purchase["PurchaseState"] = purchase.PurchaseState.ToString();
            json_purchase["DeveloperPayload"] = purchase.DeveloperPayload;
            json_purchase["Token"] = purchase.Token;
            json_purchase["OriginalJson"] = purchase.OriginalJson;
            json_purchase["Signature"] = purchase.Signature;
            json_purchase["AppstoreName"] = purchase.AppstoreName;
            json_purchase["Receipt"] = purchase.Receipt;
            return json_purchase;
        }

        public static JSONNode SkuDetailsToJSON(SkuDetails sku)
        {
            var param = new JSONClass();
            param["CurrencyCode"] = sku.CurrencyCode;
            param["Description"] = sku.Description;
            param["ItemType"] = sku.ItemType;
            param["Json"] = sku.Json;
            param["Price"] = sku.Price;
            param["PriceValue"] = sku.PriceValue;
            param["Sku"] = sku.Sku;
            param["Title"] = sku.Title;
            param["Type"] = sku.Type;
            return param;
        }

        /// <summary>
        /// Builds OwnedSkus as plain SKU strings, AvailableSkus as SkuDetailsToJSON objects and
        /// Purchases as PurchaseToJSON objects.
        /// </summary>
        public static JSONNode InventoryToJSON(Inventory inventory)
        {
            var param = new JSONClass();

            // The second variable refers to the same array, so adding through it fills
            // param["OwnedSkus"].
            var skusArray = param["OwnedSkus"] = new JSONArray();
            var skusNode = skusArray;
            var skusList = inventory.GetAllOwnedSkus();
            foreach (var sku in skusList)
            {
                skusNode.Add(new JSONData(sku));
            }

            var availableSkusArray = param["AvailableSkus"] = new JSONArray();
            var availableSkusNode = availableSkusArray;
            var availableSkusList = inventory.GetAllAvailableSkus();
            foreach (var sku in availableSkusList)
            {
                availableSkusNode.Add(SkuDetailsToJSON(sku));
            }

            var purchasesArray = param["Purchases"] = new JSONArray();
            var purchasesNode = purchasesArray;
            var purchasesList = inventory.GetAllPurchases();
            foreach (var purchase in purchasesList)
            {
                purchasesNode.Add(PurchaseToJSON(purchase));
            }

            return param;
        }
    }
}
