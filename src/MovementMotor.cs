using UnityEngine;

namespace Oblerio
{
    /// <summary>
    /// Plain data holder for movement direction, target and facing, set from other scripts.
    /// </summary>
    public class MovementMotor : MonoBehaviour
    {
        [HideInInspector]
        public Vector3 movementDirection;

        [HideInInspector]
        public Vector3 movementTarget;

        [HideInInspector]
        public Vector3 facingDirection;
    }
}
