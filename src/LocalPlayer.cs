/*
 * Local player root that caches its sibling components and learns its camera once CameraSpawn
 * reports it. It also switches the body between shown and hidden states around a respawn, and
 * announces each respawn over the network.
 */
using UnityEngine;

namespace Oblerio
{
    public class LocalPlayer : Player
    {
        public Collider BodyCollider;
        public Transform BodyModel;
        [HideInInspector] public Rigidbody Rigidbody;
        [HideInInspector] public LocalPlayerMove Move;
        [HideInInspector] public PlayerHealth Health;
        [HideInInspector] public WeaponManagerLocal Shoot;
        /// <summary>
        /// Stays null until CameraSpawn calls OnCameraSpawn. Pause and LocalPlayerMove both read
        /// it, so they need the camera to have spawned first.
        /// </summary>
        [HideInInspector] public PlayerCamera Camera;
        [HideInInspector] public TeamPlayer Team;

        public event System.Action<Player> OnRespawn;

        /// <summary>
        /// Reports the rigidbody's velocity, where the base Player reports zero.
        /// </summary>
        public override Vector3 Velocity { get { return Rigidbody.velocity; } }

        protected override void Awake()
        {
            base.Awake();
            Rigidbody = GetComponent<Rigidbody>();
            Move = GetComponent<LocalPlayerMove>();
            Health = GetComponent<PlayerHealth>();
            Shoot = GetComponent<WeaponManagerLocal>();
            Team = GetComponent<TeamPlayer>();

            FindObjectOfType<CameraSpawn>().OnSpawn(OnCameraSpawn);
        }

        private void OnCameraSpawn(PlayerCamera cam)
        {
            Camera = cam;
        }

        /// <summary>
        /// Re-enables collision, the model, shooting and movement, wakes the rigidbody and raises
        /// OnRespawn. It then sends the current position reliably as a PlayerRespawn message.
        /// </summary>
        public void ShowBody()
        {
            BodyCollider.enabled = true;
            BodyModel.gameObject.SetActive(true);

            Shoot.enabled = true;
            Move.Stop(false);

            GetComponent<Rigidbody>().WakeUp();

            if(OnRespawn != null)
                OnRespawn(this);

            var writer = net.InitWriter(NetworkMessageType.PlayerRespawn);
            writer.Write(transform.position);
            net.SendReliable(writer.AsArray());
        }

        /// <summary>
        /// Reverses ShowBody locally and puts the rigidbody to sleep, but sends no network message.
        /// </summary>
        public void HideBody()
        {
            BodyCollider.enabled = false;
            BodyModel.gameObject.SetActive(false);
            Move.Stop(true);
            Shoot.Stop();

            GetComponent<Rigidbody>().Sleep();
        }

        public void Pause()
        {
            Move.Stop(true);
            Shoot.Stop();
            Camera.Aim.gameObject.SetActive(false);
        }
    }
}
