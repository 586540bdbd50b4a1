/*
 * Makes a pooled pickup appear in the network object table only while it is active. It opts out of
 * automatic registration in Awake, adds itself on Activate and removes itself on Release.
 */
using UnityEngine;
using System;

namespace Oblerio
{
    [RequireComponent(typeof(NetworkObject))]
    public class NetworkPickup : BasePickup
    {
        [HideInInspector]
        public NetworkObject net;

        protected virtual void Awake()
        {
            net = GetComponent<NetworkObject>();
            net.SkipAddNetworkObject = true;
        }

        public override void Activate()
        {
            base.Activate();

            if (net.manager != null)
            {
                net.manager.AddNetworkObject(net);
            }
        }

        public override void Release()
        {
            // A failed removal is logged and swallowed, so base.Release still runs.
            try
            {
                if (net != null && net.manager != null)
                {
                    net.manager.RemoveNetworkObject(net);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[NetworkPickup.Release()] " + gameObject.name + " - " + e.ToString() + " - " + e.StackTrace);
            }

            base.Release();
        }
    }
}
