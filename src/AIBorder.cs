/*
 * Draws editor gizmos for the object's box collider: a pinkish line along its bounds diagonal, and
 * small cubes at the object's position and at both bounds corners.
 */
using UnityEngine;

namespace Oblerio
{
    public class AIBorder : MonoBehaviour
    {
        void OnDrawGizmos()
        {
            var box = GetComponent<BoxCollider>();
        
            Gizmos.color = new Color(1, 0.5f, 0.5f, 1);
            Gizmos.DrawLine(box.bounds.min, box.bounds.max);
            Gizmos.DrawCube(transform.position, Vector3.one / 3);
            Gizmos.DrawCube(box.bounds.min, Vector3.one / 3);
            Gizmos.DrawCube(box.bounds.max, Vector3.one / 3);
        }
    }
}
