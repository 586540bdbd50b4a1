/*
 * Holds the interpolation target for a physics box synced over the network. Spawners seed it with
 * the spawn position and rotation through SetRemoteState.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Oblerio
{
    [DisallowMultipleComponent]
    public class NetworkPhysicsBox : NetworkComponent
    {
        public float SyncInterval = 0.1f;
        public float RemoteLerpRate = 15f;

        bool is_moving;

        Rigidbody rigidbody;
        float broadcast_pos_timeout;

        Vector3 remote_position = Vector3.zero;
        /// <summary>
        /// Stored as Euler angles, the form the spawner passes in.
        /// </summary>
        Vector3 remote_rotation = Vector3.zero;
        Vector3 SmoothDampVelocity = Vector3.zero;

        public void SetRemoteState(Vector3 pos, Vector3 rot)
        {
            remote_position = pos;
            remote_rotation = rot;
        }
    }
}
