/*
 * Rotates each listed transform by RotateVector whenever any collider enters the trigger.
 */
using UnityEngine;

namespace Oblerio
{
    public class RotateOnTrigger : MonoBehaviour
    {
        public Transform[] ObjectsToRotate;
        public Vector3 RotateVector;

        void OnTriggerEnter(Collider other)
        {
            foreach (var tr in ObjectsToRotate)
                tr.Rotate(RotateVector);
        }
    }
}
