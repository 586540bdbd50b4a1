/*
 * Only an empty Start is defined, so this component adds no behaviour.
 */
using UnityEngine;
using System.Net.Sockets;

namespace Oblerio
{
    public class ServerBroadcastListen : MonoBehaviour
    {
        void Start()
        {
            
        }
    }
}
