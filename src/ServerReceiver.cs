/*
 * Its Start is empty, so this component does nothing at runtime.
 */
using UnityEngine;

namespace Oblerio
{
    public class ServerReceiver : MonoBehaviour
    {
        void Start()
        {

        }
    }
}
