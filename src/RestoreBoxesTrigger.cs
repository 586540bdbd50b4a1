/*
 * When the player enters, calls Restore on every listed point box.
 */
using UnityEngine;

namespace Oblerio
{
    public class RestoreBoxesTrigger : MonoBehaviour
    {
        public PointBox[] Boxes;

        void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;

            foreach (var box in Boxes)
                box.Restore();
        }
    }
}
