/*
 * Turns a character toward keyboard or stick input and feeds the input strength to its Animator.
 */
using Oblerio;
using System;
using UnityEngine;

namespace Oblerio
{
    public class Player03 : MonoBehaviour
    {
        Animator anim;

        public Transform CameraDirection;

        void Start()
        {
            anim = GetComponent<Animator>();
        }

        void Update()
        {
            var move = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

            // Diagonal input could reach a length of 1.41; clamping keeps the animator speed
            // between 0 and 1.
            if (move.sqrMagnitude > 1) move.Normalize();

            anim.SetFloat("speed", move.sqrMagnitude);

            // The direction is taken relative to the body's current facing, so sideways input
            // keeps it turning while held.
            var worldMove = transform.TransformVector(move);

            // Fixed blend factor of deltaTime times 1. With no input there is no direction to face.
            if (move.sqrMagnitude > 0)
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(worldMove), Time.deltaTime * 1);

        }
    }
}
