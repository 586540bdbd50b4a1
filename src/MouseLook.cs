/*
 * Rotates the yaw and pitch targets from smoothed mouse input plus the gamepad look axes. It also
 * rolls the pitch target so it leans with fast sideways mouse movement. Update accumulates the
 * angles and the roll and limits them, and LateUpdate rebuilds both rotations from them and from
 * the rotation captured in Start.
 */
using UnityEngine;

namespace Oblerio
{
    public class MouseLook : MonoBehaviour
    {
        public Vector2 RotationPitchLimit = new Vector2(90f, -90f);
        public Vector2 RotationYawLimit = new Vector2(-360f, 360f);
        public Transform YawTarget;
        public Transform PitchTarget;
        public float startDelay;
        protected Vector2 m_InitialRotation = Vector2.zero;
        protected float m_Pitch;
        protected float m_Yaw;
        public SmoothMouse SmoothMouse;
        public float RollScale = 5f;
        public float RollSpeedIn = 0.1f;
        public float RollSpeedOut = 0.1f;
        public float GamepadLookSensitivity;

        [HideInInspector]
        public bool InvertGamepadY;

        PlayerInputAction look_horisontal;
        PlayerInputAction look_vertical;

        float current_roll;
        float current_roll_speed;
        /// <summary>
        /// The number of frames ignored at the start, before any input is applied.
        /// </summary>
        private int skipFrames = 10;

        public bool IsActive = true;

        void Start()
        {
            look_horisontal = PlayerInput.GetAxis("LookHorizontal");
            look_vertical = PlayerInput.GetAxis("LookVertical");

            // Looks for SmoothMouse on this object and then anywhere in the scene; if none is
            // found, the component disables itself.
            if(SmoothMouse == null)
                SmoothMouse = GetComponent<SmoothMouse>();

            if(SmoothMouse == null)
                SmoothMouse = Object.FindObjectOfType<SmoothMouse>();

            if(SmoothMouse == null)
            {
                enabled = false;
                return;
            }

            if(YawTarget == null)
                YawTarget = transform;

            if(PitchTarget == null)
                PitchTarget = transform;

            m_InitialRotation = new Vector2(PitchTarget.eulerAngles.y, PitchTarget.eulerAngles.x);
        }

        void Update()
        {
            // While inactive the angles stay frozen, but LateUpdate still writes the rotations.
            if(IsActive == false)
                return;

            if(skipFrames > 0)
            {
                skipFrames--;
                return;
            }

            // The mouse delta on each axis is scaled by that axis's sensitivity plus the
            // acceleration rate; the pitch delta is subtracted.
            m_Yaw += SmoothMouse.Mouse.InputVector.x * (SmoothMouse.Mouse.Sensitivity.x + SmoothMouse.Mouse.AccelerationRate);
            m_Pitch -= SmoothMouse.Mouse.InputVector.y * (SmoothMouse.Mouse.Sensitivity.y + SmoothMouse.Mouse.AccelerationRate);

            // gamepad
            m_Yaw += look_horisontal.Value * GamepadLookSensitivity * Time.unscaledDeltaTime;

            // InvertGamepadY flips the sign of the gamepad pitch only; mouse pitch is not
            // affected.
            if(InvertGamepadY)
                m_Pitch += look_vertical.Value * GamepadLookSensitivity * Time.unscaledDeltaTime;
            else
                m_Pitch -= look_vertical.Value * GamepadLookSensitivity * Time.unscaledDeltaTime;

            // Yaw
            m_Yaw = m_Yaw < -360.0f ? m_Yaw += 360.0f : m_Yaw;
            m_Yaw = m_Yaw > 360 ? m_Yaw -= 360.0f : m_Yaw;
            m_Yaw = Mathf.Clamp(m_Yaw, RotationYawLimit.x, RotationYawLimit.y);
            // Pitch
            m_Pitch = m_Pitch < -360.0f ? m_Pitch += 360.0f : m_Pitch;
            m_Pitch = m_Pitch > 360 ? m_Pitch -= 360.0f : m_Pitch;
            // The limits are negated, so the default (90, -90) clamps pitch to the range -90 to
            // 90.
            m_Pitch = Mathf.Clamp(m_Pitch, -RotationPitchLimit.x, -RotationPitchLimit.y);

            // The target roll follows sideways mouse speed: with RollScale 5, an InputVector.x of
            // 1 gives 5.
            float target = SmoothMouse.Mouse.InputVector.x * RollScale;

            // && binds tighter than ||, so this reads (target > 3 and roll below target) or
            // (target < -3 and roll above target).
            if(target > 3 && current_roll < target || target < -3 && current_roll > target)
                current_roll_speed = Mathf.Lerp(current_roll_speed, RollSpeedIn, 0.1f);
            else
                current_roll_speed = Mathf.Lerp(current_roll_speed, RollSpeedOut, 0.1f);

            // Roll speed eases 10% per frame toward RollSpeedIn while a strong movement is still
            // building roll, and toward RollSpeedOut otherwise. The roll then moves that fraction
            // of the way to target.
            current_roll = Mathf.Lerp(current_roll, target, current_roll_speed);
        }

        void LateUpdate()
        {
            var yawRot = Quaternion.AngleAxis(m_Yaw + m_InitialRotation.x, Vector3.up);
            var pitchRot = Quaternion.AngleAxis(0, Vector3.left);
            YawTarget.rotation = NaNSafe.Quaternion(yawRot * pitchRot, YawTarget.rotation);

            pitchRot = Quaternion.AngleAxis(-m_Pitch - m_InitialRotation.y, Vector3.left);
            PitchTarget.rotation = NaNSafe.Quaternion(yawRot * pitchRot, PitchTarget.rotation);

            // The roll is added on top of the pitch rotation after it is set, around the target's
            // local z axis.
            PitchTarget.localEulerAngles += Vector3.forward * current_roll;
        }
    }
}
