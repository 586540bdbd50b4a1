/*
 * Drives the local player's rigidbody from input and the camera, and reports its state to the
 * network. Update latches jump presses and every 0.1 s sends a position and yaw. FixedUpdate
 * samples the remaining input into an InputState, runs a sphere-cast ground check, sets the
 * rigidbody velocity for the step and feeds the animator. The ground check starts the
 * squash-and-stretch landing coroutine and reports grounded changes, while a jump starts the
 * stretch coroutine. Stop, EnableInput and DisableInput let other components freeze all movement
 * or only the input.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

namespace Oblerio
{
    public class LocalPlayerMove : PlayerMove
    {
        public Rigidbody Rigidbody;
        public Animator Model;

        [SerializeField] private LayerMask GroundedLayerMask;
        [SerializeField] private float Speed = 600f;
        [SerializeField] private float RunSpeed = 1;
        [SerializeField] private float InitJumpPower = 2f;
        [SerializeField] private float JumpSpeed = 35f;
        [SerializeField] private float JumpSpeedDown = 35f;
        [SerializeField] private float FallSpeed = 35f;
        [SerializeField] private float SphereCastExt = 0.1f;
        [SerializeField] private float Gravity = 2f;
        [SerializeField] private float RemoteLerpRate = 15f;
        [SerializeField] private float ClientToServerSyncInterval = 0.05f;

        [SerializeField] private float JumpAnimationScale = 1.6f;
        [SerializeField] private float JumpAnimationSpeed = 2f;
        [SerializeField] private float LandAnimationScale = 0.6f;
        [SerializeField] private float LandAnimationSpeed = 2f;

        [SerializeField] private float was_grounded_time_limit = 5;


        private float was_grounded_time;

        private float sync_pos_timeout;

        /// <summary>
        /// Shared by Update, which sets jump, and FixedUpdate, which fills in the rest and clears
        /// jump once it has been used.
        /// </summary>
        private InputState input = new InputState();

        private PlayerInputAction jump_action;
        private PlayerInputAction run_action;
        private PlayerInputAction move_horizontal;
        private PlayerInputAction move_vertical;

        private bool enable_input = true;

        private LocalPlayer root;
        private Transform body_transform;
        private CapsuleCollider capsule;
        private Vector3 ground_normal;
        private float jump_power;
        private Vector3 sphereCastShift;
        private Rigidbody platform;

        private Transform model_transform;

        protected override void Awake()
        {
            base.Awake();
            body_transform = Rigidbody.transform;
            root = GetComponent<LocalPlayer>();
            // The child that the jump and landing coroutines scale.
            model_transform = transform.FindChild("Model");
        }

        void Start()
        {
            net = GetComponent<NetworkObject>();

            jump_action = PlayerInput.GetAction("Jump");
            run_action = PlayerInput.GetAction("Run");

            move_horizontal = PlayerInput.GetAxis("MoveHorizontal");
            move_vertical = PlayerInput.GetAxis("MoveVertical");

            capsule = Rigidbody.GetComponent<CapsuleCollider>();
            // Only the capsule's z offset is kept; the ground check rotates it into world space
            // with the body.
            sphereCastShift = new Vector3(0f, 0f, capsule.center.z);
        }

        void Update()
        {
            // Presses are read every frame but physics runs at a fixed step, so the jump flag is
            // latched here. It stays set until update_rigidbody uses it, and no press is queued
            // while timeScale is 0.
            if(enable_input && jump_action.WasPressed && !input.jump && Time.timeScale > 0f)
                input.jump = true;

            if(net.manager != null)
            {
                sync_pos_timeout -= Time.unscaledDeltaTime;

                if(sync_pos_timeout <= 0)
                {
                    sync_pos_timeout = 0.1f;

                    var writer = net.InitWriter(NetworkMessageType.PlayerPosition);
                    // The position is extrapolated 0.1 s ahead: at velocity (5, 0, 0) it is sent
                    // 0.5 units further along x. RemotePlayerMove reads the Vector3 first and then
                    // the float yaw, so this order must be kept.
                    writer.Write(transform.position + Rigidbody.velocity * 0.1f);
                    writer.Write(transform.rotation.eulerAngles.y);
                    net.SendReliable(writer.AsArray());
                }
            }
        }

        private void FixedUpdate()
        {
            if(enable_input)
            {
                input.vector_raw = new Vector2(move_horizontal.Value, move_vertical.Value);

                // Caps the length at 1 so diagonal input is not faster: (1, 1) becomes about
                // (0.71, 0.71).
                if(input.vector_raw.magnitude > 1f)
                    input.vector_raw.Normalize();

                // Moves halfway to the raw value each step, so a change from 0 to 1 gives 0.5,
                // then 0.75, then 0.875.
                input.vector = Vector2.Lerp(input.vector, input.vector_raw, 0.5f);

                input.run = run_action.IsPressed;
                // Requires root.Camera to be set whenever input is enabled.
                input.forward = root.Camera.Direction.forward;
                input.right = root.Camera.Direction.right;
                input.up = root.Camera.Direction.up;
                input.rotation_y = root.Camera.Direction.rotation.eulerAngles.y;
            }

            grount_check();

            update_rigidbody(input);
            // The animation uses velocity relative to a moving platform, so a player standing
            // still on one looks idle.
            update_animation(platform == null ? Rigidbody.velocity : Rigidbody.velocity - platform.velocity);
        }

        private void grount_check()
        {
            RaycastHit hit;
            bool was_grounded = IsGrounded;

            // The sphere starts half the capsule height above the body, shifted by the rotated
            // capsule z offset. With height 2, radius 0.5 and SphereCastExt 0.1, it starts 1 above
            // with radius 0.6 and travels 1 - 0.6 + 0.1 = 0.5. Its bottom therefore reaches 0.1
            // below the body position.
            Vector3 sphere_pos = body_transform.position + body_transform.TransformVector(sphereCastShift) + Vector3.up * (capsule.height / 2f);
            bool downCast = Physics.SphereCast(sphere_pos, capsule.radius + SphereCastExt, Vector3.down, out hit, capsule.height / 2f - (capsule.radius + SphereCastExt) + 0.1f, GroundedLayerMask);
            // Trigger colliders never count as ground.
            downCast = downCast && !hit.collider.isTrigger;

            if(downCast)
            {
                ground_normal = hit.normal;
                // Surfaces tilted 60° or more keep their normal for the slope projection but do
                // not count as grounded.
                IsGrounded = Vector3.Angle(ground_normal, Vector3.up) < 60f;
            }
            else
            {
                ground_normal = Vector3.up;
                IsGrounded = false;
            }

            // hit is read only when grounded, and being grounded implies that the cast hit
            // something.
            if(IsGrounded && hit.collider.CompareTag("MovingPlatform"))
                platform = hit.collider.GetComponent<Rigidbody>();
            else
                platform = null;

            // The landing effect starts only in the step where grounded turns true, and it
            // receives the vertical speed at that moment.
            if(!was_grounded && IsGrounded)
                StartCoroutine(landing(Rigidbody.velocity.y));

            if(IsGrounded != was_grounded && net.manager != null)
            {
                var grounded_message = net.InitWriter(NetworkMessageType.PlayerGrounded);
                grounded_message.Write(IsGrounded);
                net.SendUnReliable(grounded_message.AsArray());
            }
        }

        private void update_rigidbody(InputState input)
        {
            // Despite its name, this is the angle between the camera's forward and straight down.
            // When looking almost straight down or up, the flattened forward would be near zero,
            // so the camera's up (or its negative) is used as the walk direction instead.
            float up_DOT = Vector3.Angle(input.forward, Vector3.down);
            Vector3 forward = input.forward;

            if(up_DOT < 10)
                forward = input.up;
            else if(up_DOT > 170)
                forward = -input.up;

            Vector3 to_forward = new Vector3(forward.x, 0, forward.z).normalized;
            Vector3 to_right = new Vector3(input.right.x, 0, input.right.z).normalized;

            Vector3 direction = to_forward * input.vector.y * Speed * GameTime.Delta + to_right * input.vector.x * Speed * GameTime.Delta;
            // The projection keeps movement along slopes instead of into them or off them.
            direction = Vector3.ProjectOnPlane(direction, ground_normal);

            // A jump is allowed while the last grounded step is less than was_grounded_time_limit
            // seconds ago, so a jump can still start shortly after leaving an edge. The timestamp
            // is refreshed only after this check.
            if(input.jump && Time.time - was_grounded_time < was_grounded_time_limit)
            {
                jump_power = JumpSpeed;
                direction += Vector3.up * jump_power;

                StartCoroutine(jumping());
            }

            if(IsGrounded)
            {
                was_grounded_time = Time.time;

                if(input.run) 
                    direction *= RunSpeed;

                // jump_power is not reset in the step that jumps, so JumpSpeed carries over into
                // the air.
                if(!input.jump)
                    jump_power = InitJumpPower;
            }
            else
            {
                // In the air, jump_power decays at JumpSpeedDown while positive and at FallSpeed
                // once it crosses zero, and it becomes the vertical velocity. If GameTime.Delta is
                // 0.02, JumpSpeed 35 with JumpSpeedDown 35 drops by 0.7 per step and reaches zero
                // after 50 steps.
                if(jump_power > 0f)
                    jump_power -= JumpSpeedDown * GameTime.Delta;
                else
                    jump_power -= FallSpeed * GameTime.Delta;

                direction += Vector3.up * jump_power;
            }

            if(platform != null)
                direction += platform.velocity;

            // A velocity change of direction minus the current velocity sets the velocity to
            // direction, regardless of mass.
            var force = direction - Rigidbody.velocity;
            Rigidbody.AddForce(force, ForceMode.VelocityChange);

            Rigidbody.rotation = Quaternion.Euler(0f, input.rotation_y, 0f);

            input.jump = false;

            // This is applied together with the change above in the same step, so airborne
            // velocity becomes direction plus Physics.gravity * Gravity. The next step resets it
            // to direction, so the term is a constant downward offset that does not accumulate.
            if(!IsGrounded)
                Rigidbody.AddForce(Physics.gravity * Gravity, ForceMode.VelocityChange);
        }

        public void update_animation(Vector3 velocity)
        {
            // Local velocity divided by 12: moving forward at 6 units/s gives direct_speed 0.5 and
            // speed 0.25.
            Vector3 velo = body_transform.InverseTransformDirection(velocity) / 12f;

            // speed is zero while grounded without stick input, so drifting with no input shows no
            // walk animation.
            Model.SetFloat("speed", input.vector_raw.sqrMagnitude > 0 || !IsGrounded ? velo.sqrMagnitude : 0);
            Model.SetFloat("direct_speed", velo.z);
            Model.SetFloat("side_speed", velo.x);
        }

        IEnumerator jumping()
        {
            Vector3 scale1 = new Vector3(1, JumpAnimationScale, 1);
            Vector3 scale2 = new Vector3(1, 1, 1);

            // Stretches to JumpAnimationScale at 2.5 times the return rate, then eases back. With
            // JumpAnimationSpeed 2 that takes 0.2 s out and 0.5 s back, and scaled deltaTime stops
            // it while paused.
            for(float i = 0f; i < 1f; i += Time.deltaTime * JumpAnimationSpeed * 2.5f)
            {
                model_transform.localScale = Vector3.Lerp(scale2, scale1, i);
                yield return null;
            }

            for(float i = 0f; i < 1f; i += Time.deltaTime * JumpAnimationSpeed)
            {
                model_transform.localScale = Vector3.Lerp(scale1, scale2, i);
                yield return null;
            }

            model_transform.localScale = scale2;
        }

        IEnumerator landing(float force)
        {
            // Only landings faster than 5 units/s downward squash the model.
            if(force < -5)
            {
                Vector3 scale1 = new Vector3(1, LandAnimationScale, 1);
                Vector3 scale2 = new Vector3(1, 1, 1);

                for(float i = 0f; i < 1f; i += Time.deltaTime * LandAnimationSpeed * 2.5f)
                {
                    model_transform.localScale = Vector3.Lerp(scale2, scale1, i);
                    yield return null;
                }

                for(float i = 0f; i < 1f; i += Time.deltaTime * LandAnimationSpeed)
                {
                    model_transform.localScale = Vector3.Lerp(scale1, scale2, i);
                    yield return null;
                }

                model_transform.localScale = scale2;
            }
        }

        /// <summary>
        /// true zeroes the animator values, the velocities and any pending input, then disables the
        /// component so Update and FixedUpdate stop. false only re-enables it.
        /// </summary>
        public void Stop(bool stop)
        {
            if(stop)
            {
                Model.SetFloat("speed", 0);
                Model.SetFloat("direct_speed", 0);
                Model.SetFloat("side_speed", 0);

                Rigidbody.velocity = Vector3.zero;
                Rigidbody.angularVelocity = Vector3.zero;
                
                input.vector = Vector2.zero;
                input.jump = false;

                enabled = false;
            }
            else
                enabled = true;
        }

        public void EnableInput()
        {
            enable_input = true;
        }

        /// <summary>
        /// Clears movement and jump input but keeps physics running; the last camera directions
        /// stay in input.
        /// </summary>
        public void DisableInput()
        {
            enable_input = false;
            input.jump = false;
            input.run = false;
            input.vector = Vector3.zero;
            input.vector_raw = Vector3.zero;
        }

        /// <summary>
        /// vector_raw is the capped stick value and vector its smoothed copy; the rest is the
        /// camera frame sampled in FixedUpdate.
        /// </summary>
        private class InputState
        {
            public Vector2 vector_raw = Vector2.zero;
            public Vector2 vector = Vector2.zero;
            public Vector3 forward = Vector3.zero;
            public Vector3 right = Vector3.zero;
            public Vector3 up = Vector3.zero;
            public bool jump;
            public bool run;
            public float rotation_y;
        }
    }
}
