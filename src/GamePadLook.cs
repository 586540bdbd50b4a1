/*
 * Turns the yaw target horizontally from the gamepad look axis, in one of four modes chosen from
 * player preferences. Update converts the stick value into a change of m_Yaw according to Mode,
 * then wraps and clamps it. LateUpdate builds the rotations for YawTarget and PitchTarget from
 * m_Yaw plus the rotation captured in Start. The static settings methods store the mode under
 * PREFS_KEY and push a new mode into the first GamePadLook found, and OnEnable reloads the mode
 * from preferences.
 */
using UnityEngine;

namespace Oblerio
{
    public class GamePadLook : MonoBehaviour
    {
        const string PREFS_KEY = "settings.input.gamepad.look.mode";

        /// <summary>
        /// Stored by its int value, so Raw is 0, Constant 1, Push 2 and Steps 3; reordering the
        /// members changes what saved settings mean.
        /// </summary>
        public enum RotateMode
        {
            Raw,
            Constant,
            Push,
            Steps
        }

        public Vector2 RotationPitchLimit = new Vector2(90f, -90f);
        public Vector2 RotationYawLimit = new Vector2(-360f, 360f);
        public Transform YawTarget;
        public Transform PitchTarget;
        /// <summary>
        /// x holds the starting yaw and y the starting pitch, both taken from PitchTarget's Euler
        /// angles in Start.
        /// </summary>
        private Vector2 m_InitialRotation = Vector2.zero;
        public float Sensitivity;

        float m_Pitch;
        float m_Yaw;

        PlayerInputAction look_horizontal;
        RotateMode Mode;

        /// <summary>
        /// Push mode latch: set when a 45° turn fires, and cleared only once the stick returns
        /// inside ±0.3.
        /// </summary>
        bool is_pushed;
        /// <summary>
        /// Steps mode: the unscaled time after which the next 30° step may fire.
        /// </summary>
        float next_step;

        void Start()
        {
            // If any connected joystick reports exactly this name, the component disables itself
            // and skips the setup below, leaving look_horizontal null.
            var joys = Input.GetJoystickNames();

            foreach(var str in joys)
                if(str == "Wireless Controller")
                    enabled = false;

            if(enabled == false)
                return;

            look_horizontal = PlayerInput.GetAxis("LookHorizontal");
            m_InitialRotation = new Vector2(PitchTarget.eulerAngles.y, PitchTarget.eulerAngles.x);
        }

        void OnEnable()
        {
            // Reloads the mode each time the component is enabled, so a change saved while it was
            // disabled takes effect.
            Mode = GetSettings();
        }

        void Update()
        {
            if(look_horizontal == null)
                return;

            // Every mode uses unscaled time, so turning still works when Time.timeScale is 0.
            switch(Mode)
            {
                case RotateMode.Constant:
                    {
                        // Constant: any deflection past ±0.5 turns at a fixed rate whatever the
                        // exact stick value; with Sensitivity 180 that is 90 degrees per second.
                        if(look_horizontal.Value >= 0.5f)
                            m_Yaw += 0.5f * Sensitivity * Time.unscaledDeltaTime;
                        else if(look_horizontal.Value <= -0.5f)
                            m_Yaw -= 0.5f * Sensitivity * Time.unscaledDeltaTime;
                        break;
                    }
                case RotateMode.Push:
                    {
                        // Push: each push past ±0.9 gives one 45° turn, and the stick must come
                        // back inside ±0.3 before the next one, so a held stick turns only once.
                        if(is_pushed == false)
                        {
                            if(look_horizontal.Value > 0.9f)
                            {
                                is_pushed = true;
                                m_Yaw += 45;
                            }
                            else if(look_horizontal.Value < -0.9f)
                            {
                                is_pushed = true;
                                m_Yaw -= 45;
                            }
                        }
                        else
                        {
                            if(look_horizontal.Value < 0.3f && look_horizontal.Value > -0.3f)
                                is_pushed = false;
                        }

                        break;
                    }
                case RotateMode.Raw:
                    {
                        m_Yaw += look_horizontal.Value * Sensitivity * Time.unscaledDeltaTime;
                        break;
                    }
                case RotateMode.Steps:
                    {
                        // Steps: while the stick is held past ±0.9 it turns 30° at most once every
                        // 0.15 s, so holding it for half a second gives up to four steps.
                        if(Time.unscaledTime > next_step)
                        {
                            if(look_horizontal.Value > 0.9f)
                            {
                                next_step = Time.unscaledTime + 0.15f;
                                m_Yaw += 30;
                            }
                            else if(look_horizontal.Value < -0.9f)
                            {
                                next_step = Time.unscaledTime + 0.15f;
                                m_Yaw -= 30;
                            }
                        }
                        break;
                    }
            }

            // Each assignment inside the ternary yields the adjusted value, so -365 becomes -5 and
            // 370 becomes 10. Only one 360 is removed per frame, and the result is then clamped to
            // RotationYawLimit.
            m_Yaw = m_Yaw < -360.0f ? m_Yaw += 360.0f : m_Yaw;
            m_Yaw = m_Yaw > 360 ? m_Yaw -= 360.0f : m_Yaw;
            m_Yaw = Mathf.Clamp(m_Yaw, RotationYawLimit.x, RotationYawLimit.y);
        }

        void LateUpdate()
        {
            var yawRot = Quaternion.AngleAxis(m_Yaw + m_InitialRotation.x, Vector3.up);
            // A zero-angle pitch, so YawTarget receives only the yaw.
            var pitchRot = Quaternion.AngleAxis(0, Vector3.left);
            YawTarget.rotation = NaNSafe.Quaternion(yawRot * pitchRot, YawTarget.rotation);

            // PitchTarget combines the same yaw with the pitch, offset by the initial pitch.
            pitchRot = Quaternion.AngleAxis(-m_Pitch - m_InitialRotation.y, Vector3.left);
            PitchTarget.rotation = NaNSafe.Quaternion(yawRot * pitchRot, PitchTarget.rotation);
        }

        /// <summary>
        /// Returns Raw when nothing has been saved; otherwise the saved int is cast straight to the
        /// enum.
        /// </summary>
        public static RotateMode GetSettings()
        {
            if(PlayerPrefs.HasKey(PREFS_KEY) == false)
                return RotateMode.Raw;

            return (RotateMode)PlayerPrefs.GetInt(PREFS_KEY);
        }
        public static void SetSettings(RotateMode mode)
        {
            PlayerPrefs.SetInt(PREFS_KEY, (int)mode);
            PlayerPrefs.Save();

            // Only the first GamePadLook found is updated; any others pick up the saved mode when
            // they are next enabled.
            var pad = Object.FindObjectOfType<GamePadLook>();

            if(pad != null)
                pad.Mode = mode;
        }
        public static void ToggleSettings()
        {
            // Cycles Raw, Constant, Push, Steps and back to Raw, saving each choice. A stored
            // value outside these four matches no case and leaves the setting unchanged.
            GamePadLook.RotateMode mode = GetSettings();

            switch(mode)
            {
                case RotateMode.Raw:
                    SetSettings(RotateMode.Constant);
                    break;
                case RotateMode.Constant:
                    SetSettings(RotateMode.Push);
                    break;
                case RotateMode.Push:
                    SetSettings(RotateMode.Steps);                
                    break;
                case RotateMode.Steps:
                    SetSettings(RotateMode.Raw);
                    break;
            }
        }
    }
}
