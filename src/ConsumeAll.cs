/*
 * Consumes every purchase that the store reports for the known SKUs. Start subscribes to OpenIAB's
 * static events before it initialises the plugin, so the first events reach these handlers. Once
 * billing is reported as supported, the inventory for StoreManager.SKUs is queried. Each purchase
 * in the result is passed to consumeProduct, and the outcomes are only written to the log.
 */
using System.Collections.Generic;
using UnityEngine;

using OnePF;

namespace Oblerio
{
    public class ConsumeAll : MonoBehaviour
    {
        void Start()
        {
            Debug.Log("Start...");
            OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
            OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
            OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

            init_open_iab();
        }

        void init_open_iab()
        {
            // map skus:
            foreach (var sku in StoreManager.SKUs)
            {
                // Google, Amazon, iOS and WP8 each keep the SKU's own id, while Samsung receives
                // it with the prefix shown.
                OpenIAB.mapSku(sku, OpenIAB_Android.STORE_GOOGLE, sku);
                OpenIAB.mapSku(sku, OpenIAB_Android.STORE_AMAZON, sku);
                OpenIAB.mapSku(sku, OpenIAB_Android.STORE_SAMSUNG, "SAMSUNG_ITEM_GROUP_ID/" + sku);
                OpenIAB.mapSku(sku, OpenIAB_iOS.STORE, sku);
                OpenIAB.mapSku(sku, OpenIAB_WP8.STORE, sku);
            }

            // These settings match StoreManagerOpenIAB.init_open_iab, including the single Google
            // key used to check signatures.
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
            Debug.Log("billing Supported");
            // Only the SKUs listed in StoreManager.SKUs are queried, so only their purchases can
            // come back here to be consumed.
            OpenIAB.queryInventory(StoreManager.SKUs);
        }

        void queryInventorySucceededEvent(Inventory inventory)
        {
            var purchases = inventory.GetAllPurchases();

            Debug.Log("purchases: " + purchases.Count);

            foreach (var purchase in purchases)
            {
                Debug.Log("owned: " + purchase.Sku);
                // Each purchase is consumed separately, and its result arrives later through
                // consumePurchaseSucceededEvent or consumePurchaseFailedEvent.
                OpenIAB.consumeProduct(purchase);
            }
        }
        void consumePurchaseSucceededEvent(Purchase purchase)
        {
            Debug.Log("consumed: " + purchase.Sku);
        }
        void consumePurchaseFailedEvent(string error)
        {
            Debug.Log("failed: " + error);
        }
    }
}
