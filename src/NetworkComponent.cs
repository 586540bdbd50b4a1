/*
 * Base for behaviours that need this object's NetworkObject; RequireComponent guarantees one
 * exists, and subclasses that override Awake must call base to fill net.
 */
using UnityEngine;
using UnityEngine.Networking;


namespace Oblerio
{
    [RequireComponent(typeof(NetworkObject))]
    public class NetworkComponent : MonoBehaviour
    {
        [HideInInspector]
        public NetworkObject net;

        protected virtual void Awake()
        {
            net = GetComponent<NetworkObject>();
        }
    }
}
