/*
 * Base class for platform stores. It shares billing readiness through static flags and queues
 * callbacks until a subclass reports readiness. Subclasses supply SKU info, ownership checks and
 * purchases.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio
{
    public abstract class StoreManager : MonoBehaviour
    {
        /// <summary>
        /// The SKUs that IsVrMissionsUnlocked checks and that the OpenIAB store queries.
        /// </summary>
        public static string[] SKUs = {
            "level_002",
            "level_002_001_002",
            "level_002_002_002",
            "level_002_003_001",
            "level_002_003_002"
        };

        public static bool BillingReady = false;
        public static bool BillingSupported = false;

        List<Action<bool>> OnBillingReadyCallbacks = new List<Action<bool>>();

        /// <summary>
        /// Answers synchronously: true as soon as IsBuyed reports any listed SKU as owned, and
        /// false otherwise, including when the list is empty.
        /// </summary>
        public void IsVrMissionsUnlocked(Action<bool> callback)
        {
            bool result = false;
            foreach (string sku in SKUs)
            {
                if (IsBuyed(sku))
                {
                    result = true;
                    break;
                }
            }
            callback(result);
        }

        public void OnBillingReady(Action<bool> callback)
        {
            // Once billing is ready, the stored result is returned at once. Before that, callers
            // wait in the list in the order they registered.
            if (BillingReady)
            {
                callback(BillingSupported);
            }
            else
            {
                OnBillingReadyCallbacks.Add(callback);
            }
        }

        protected void ExecOnBillingReadyCallbacks(bool supported)
        {
            BillingReady = true;
            BillingSupported = supported;

            foreach (Action<bool> callback in OnBillingReadyCallbacks)
            {
                callback(supported);
            }
            // The list is cleared after the run, so each queued callback fires once. Later
            // registrations take the immediate path.
            OnBillingReadyCallbacks.Clear();
        }

        public abstract SkuInfo GetSkuInfo(string sku);

        public abstract bool IsBuyed(string sku);

        public abstract void Purchase(string sku, string payload, Action<bool, string> callback);
    }
}
