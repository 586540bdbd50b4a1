using UnityEngine;

namespace Oblerio
{
    /// <summary>
    /// Moves its body level, at its own height, toward movementTarget at speed units a second, stops
    /// stoppingDistance short of it (measured level) and turns it to face the target; the target,
    /// direction and facing are set from other scripts.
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
        public float stoppingDistance = 3f;

        void Update()
        {
            Vector3 offset = movementTarget - transform.position;
            offset.y = 0f;
            transform.position += Vector3.ClampMagnitude(offset - Vector3.ClampMagnitude(offset, stoppingDistance), speed * Time.deltaTime);
            transform.LookAt(movementTarget, Vector3.up);
        }
    }
}
