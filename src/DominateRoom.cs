/*
 * Room that is captured by destroying its core. Capture sets IsCaptured, raises OnCaptured, raises
 * the respawn sequence's restore health and adds health to the player. Restore clears the capture
 * flag, resets the core and raises OnRestored. Awake finds the core and the enemy spawners among
 * the room's children, and those read the room back.
 */
using UnityEngine;

namespace Oblerio
{
    public class DominateRoom : MonoBehaviour
    {
        public CoreSettingsClass CoreSettings;

        [HideInInspector] public DominateCore Core;
        [HideInInspector] public DominateRoom PrevRoom;
        [HideInInspector] public bool IsCaptured;

        [HideInInspector] public DominateEnemySpawner[] EnemySpawners;

        public event System.Action<DominateRoom> OnCaptured;
        public event System.Action<DominateRoom> OnRestored;

        protected virtual void Awake()
        {
            Core = GetComponentInChildren<DominateCore>();
            Core.OnDestroyed += OnCoreDestroyed;

            EnemySpawners = GetComponentsInChildren<DominateEnemySpawner>();

            Debug.Log("[EnemySpawners] " + gameObject.name + ": " + EnemySpawners.Length);
        }

        protected virtual void OnCoreDestroyed(DominateCore core)
        {
            IsCaptured = true;

            if (OnCaptured != null)
                OnCaptured(this);

            var respawn = FindObjectOfType<RespawnSequence>();
            // Adds to the value rather than setting it, so each captured room stacks its
            // IncreasePlayerMaxHealth.
            respawn.RestoreHealth += CoreSettings.IncreasePlayerMaxHealth;

            var health = FindObjectOfType<PlayerHealth>();
            health.AddHealth(CoreSettings.AddPlayerHealth);
        }

        public virtual void Restore()
        {
            IsCaptured = false;

            Core.Restore();

            if (OnRestored != null)
                OnRestored(this);
        }

        /// <summary>
        /// Per-room core tuning: core health, seconds before the shield returns after a wave, and
        /// the player health bonuses given on capture.
        /// </summary>
        [System.Serializable]
        public class CoreSettingsClass
        {
            public float Health;
            public float ShieldRestoreTimeout;
            public int IncreasePlayerMaxHealth;
            public int AddPlayerHealth;
        }
    }
}
