/*
 * Holds the paid StartGameButtons that register under it, so that a purchase can unlock them
 * together, and looks up the StoreManager on wake.
 */
using Oblerio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Oblerio
{
    public class VrMissionsMenu : MonoBehaviour
    {
        [HideInInspector]
        public StoreManager store;

        [HideInInspector]
        public List<StartGameButton> PaidButtons = new List<StartGameButton>();

        void Awake()
        {
            store = FindObjectOfType<StoreManager>();
            // Billing registration is skipped when there is no store.
            if (store != null)
                store.OnBillingReady(OnBillingReady);
        }

        void OnBillingReady(bool supported)
        {
        }
    }
}
