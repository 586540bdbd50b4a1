/*
 * Moves a rigidbody platform back and forth between two points at MoveSpeed per second in physics
 * steps. Each enable restarts the run from StartPoint. FixedUpdate moves along a fixed unit
 * direction and, once within one step of the destination, turns toward the other end.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.AI;

namespace Oblerio
{
    public class MovingPlatform : MonoBehaviour
    {
        public float MoveSpeed = 1;
        public float StartDelay;
        public float HoldTime = 1;
        public Vector3 StartPoint;
        public Vector3 EndPoint;

        private Vector3 destination;
        private Vector3 direction;
        private WaitForSeconds wait;
        private Rigidbody rb;
        private bool moving;

        void OnEnable()
        {
            StartCoroutine(StartMove());
        }

        IEnumerator StartMove()
        {
            // On the first run only, the points are converted from the parent's local space to
            // world space, so later enables reuse the world points.
            if (wait == null)
            {
                wait = new WaitForSeconds(HoldTime);
                rb = GetComponent<Rigidbody>();
                if (transform.parent != null)
                {
                    StartPoint = transform.parent.TransformPoint(StartPoint);
                    EndPoint = transform.parent.TransformPoint(EndPoint);
                }
            }

            // Each enable snaps the platform to the start point and moves toward the end, after
            // the start delay.
            moving = false;
            transform.position = StartPoint;
            SetDestination(EndPoint);

            if (StartDelay > 0)
                yield return new WaitForSeconds(StartDelay);

            moving = true;
        }

        private void SetDestination(Vector3 pos)
        {
            destination = pos;
            // Direction is taken from the current position, so after a turn the path aims from
            // wherever the platform stopped.
            direction = (destination - transform.position).normalized;
        }

        void FixedUpdate()
        {
            if (!moving) return;

            var m = MoveSpeed * Time.fixedDeltaTime;

            rb.MovePosition(transform.position + direction * m);

            // e.g. MoveSpeed 2 and a 0.02 s step give m 0.04, so the platform turns when it is
            // closer than 0.04 to its destination.
            if ((Vector3.Distance(transform.position, destination) < m))
                SetDestination(destination == StartPoint ? EndPoint : StartPoint);
        }
    }
}
