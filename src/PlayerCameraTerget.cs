/*
 * PlayerCameraTergetRoot moves its own local position toward an offset that grows with the
 * player's local velocity, so the camera target leads movement. PlayerCameraTerget only holds
 * three values.
 */
using UnityEngine;

namespace Oblerio
{
    public class PlayerCameraTerget : MonoBehaviour
    {
        public float Distance = 1f;
        public float Height = 1f;
        public float Offset = 1f;

        void Update()
        {
           
        }
    }

    public class PlayerCameraTergetRoot : MonoBehaviour
    {
        LocalPlayerMove move;
        LocalPlayer player;

        void Start()
        {
            move = GetComponentInParent<LocalPlayerMove>();
            player = GetComponentInParent<LocalPlayer>();
        }

        void Update()
        {
            if(player.Camera == null || player.Camera.Settings == null)
                return;

            // Speed is capped at 40 and divided by 8, so this vector is at most 5 long.
            Vector3 velo = move.Rigidbody.transform.InverseTransformDirection(Vector3.ClampMagnitude(move.Rigidbody.velocity, 40)) / 8;

            // 1 when moving straight forward, rising to 1.25 when moving straight back.
            float velo_angle = Vector3.Angle(velo, Vector3.forward) / 180f / 4f + 1f;

            Vector3 target_pos = Vector3.Scale(velo, player.Camera.Settings.TergetRootAmplitude) * velo_angle;

            float lerp_rate = target_pos.sqrMagnitude / ((velo.sqrMagnitude + 0.01f) * 900) + 0.05f;

            // Only a tenth of the computed rate is blended into the settings' rate each frame.
            transform.localPosition = Vector3.Lerp(transform.localPosition, target_pos, Mathf.Lerp(player.Camera.Settings.TergetRootLerpRate, lerp_rate, 0.1f));
        }

    }
}
