using UnityEngine;

namespace Oblerio
{
    /// <summary>
    /// Moves its body toward movementTarget at speed units a second and turns it to face the target;
    /// the target, direction and facing are set from other scripts.
    /// </summary>
    public class MovementMotor : MonoBehaviour
    {
        [HideInInspector]
        public Vector3 movementDirection;

        [HideInInspector]
        public Vector3 movementTarget;

        [HideInInspector]
        public Vector3 facingDirection;

        public float speed = 5f;

        void Update()
        {
            transform.position += Vector3.ClampMagnitude(movementTarget - transform.position, speed * Time.deltaTime);
            transform.LookAt(movementTarget, Vector3.up);
        }
    }
}
