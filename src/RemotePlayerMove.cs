/*
 * Shows a remote player by following the position and grounded messages sent by its owner. The
 * position handler shifts the current state into RemotePrev, stores the new target, derives a
 * velocity and feeds the animator, and Update eases the rigidbody toward the target each frame. A
 * grounded message also sets grounded_now, which makes the position easing faster for the next
 * Update only.
 */
using UnityEngine;

namespace Oblerio
{
    public class RemotePlayerMove : PlayerMove
    {
        public Animator Model;

        public class RemoteState
        {
            public Vector3 position = Vector3.zero;
            public Vector3 velocity = Vector3.zero;
            public Quaternion rotation = Quaternion.identity;

            public void CopyFrom(RemoteState from)
            {
                position = from.position;
                rotation = from.rotation;
                velocity = from.velocity;
            }
        }

        [HideInInspector]
        public RemoteState RemoteCurrent = new RemoteState();

        [HideInInspector]
        public RemoteState RemotePrev = new RemoteState();

        public float RemoteLerpRate = 15f;
        public float SmoothDampRate = 0.2f;
        public float PredictionRate = 0.2f;

        private Vector3 SmoothDampVelocity = Vector3.zero;
        private new Rigidbody rigidbody;
        private bool grounded_now;

        void Start()
        {
            net.AddMessageHandler(NetworkMessageType.PlayerPosition, OnPlayerPosition);
            net.AddMessageHandler(NetworkMessageType.PlayerGrounded, OnPlayerGrounded);

            RemoteCurrent.position = transform.position;
            RemoteCurrent.rotation = transform.rotation;

            RemotePrev.CopyFrom(RemoteCurrent);
            rigidbody = GetComponent<Rigidbody>();
        }

        void Update()
        {
            // With SmoothDampRate 0.2, the smoothing time is 0.05 s in the frame right after a
            // grounded message.
            Vector3 pos = Vector3.SmoothDamp(transform.position, RemoteCurrent.position, ref SmoothDampVelocity, grounded_now ? SmoothDampRate / 4f : SmoothDampRate);
            Quaternion rot = Quaternion.Lerp(transform.rotation, RemoteCurrent.rotation, RemoteLerpRate * Time.deltaTime);

            rigidbody.MovePosition(pos);
            rigidbody.MoveRotation(rot);

            // Cleared here so the faster easing lasts only one frame.
            grounded_now = false;
        }

        private void OnPlayerPosition(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            RemotePrev.CopyFrom(RemoteCurrent);
            // Reads a Vector3 and then a float yaw, matching the order in which LocalPlayerMove
            // writes them.
            RemoteCurrent.position = reader.ReadVector3();
            RemoteCurrent.rotation = Quaternion.Euler(0, reader.ReadSingle(), 0);

            // Displacement since the last message times 12. The division by 12 below undoes it, so
            // moving 0.5 units forward between messages gives direct_speed 0.5 and speed 0.25.
            RemoteCurrent.velocity = (RemoteCurrent.position - RemotePrev.position) * 12f;

            Vector3 velo = transform.InverseTransformDirection(RemoteCurrent.velocity) / 12f;

            // speed is 0 once the player is within 0.2 units of the target.
            Model.SetFloat("speed", Vector3.Distance(RemoteCurrent.position, transform.position) > 0.2f ? velo.sqrMagnitude : 0f);
            Model.SetFloat("direct_speed", velo.z);
            Model.SetFloat("side_speed", velo.x);
        }

        private void OnPlayerGrounded(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            IsGrounded = reader.ReadBoolean();
            grounded_now = IsGrounded;
        }
    }
}
