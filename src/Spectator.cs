/*
 * A component whose only method is an empty Start.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Oblerio
{
    public class Spectator : MonoBehaviour
    {
        void Start()
        {
        }
    }
}
