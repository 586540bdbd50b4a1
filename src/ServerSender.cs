/*
 * Its Start method is empty, so adding this component changes no behaviour.
 */
using UnityEngine;

namespace Oblerio
{
    public class ServerSender : MonoBehaviour
    {
        void Start()
        {

        }
    }
}
