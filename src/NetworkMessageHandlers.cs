/*
 * Named dictionary type from message type to its handler, allowing one handler per type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


namespace Oblerio
{
    public class NetworkMessageHandlers : Dictionary<NetworkMessageType, MessageHandler>
    {
    }
}
