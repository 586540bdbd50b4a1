/*
 * Base class for a game mode. It gathers the components a session needs on its object, adding any
 * that are missing, and reacts to the local player's body. When the body spawns, it gets AmmoCount
 * and the session starts listening for its death. A death logs an analytics event, spawns the
 * death effect and starts the respawn sequence. Complete runs the completion sequence at most
 * once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio
{
    public abstract class GameSession : NetworkComponent
    {
        public static event Action OnStatsChanged;

        public Dictionary<int, Player> Players = new Dictionary<int, Player>();
        public Dictionary<int, int> DeathCounts = new Dictionary<int, int>();
        public Dictionary<int, int> KillCounts = new Dictionary<int, int>();

        public float RespawnTimeout = 5;
        public float RebootTimeout = 5;
        public int AmmoCount;
        public string PlayerDeathPrefabName = "Explosion-01";

        protected Coroutine DieAndRespawnCoroutine;
        protected LocalPlayer player;

        protected PlayerSpawnManager SpawnManager;
        protected RespawnSequence RespawnSequence;
        protected GameOverSequence GameOverSequence;
        protected CompleteSequence CompleteSequence;
        /// <summary>
        /// Timer is public so that other scripts, such as CompleteSequence, can read the mission
        /// time from it.
        /// </summary>
        public MissionTimer Timer;

        protected override void Awake()
        {
            base.Awake();
            // With no PlayerBodySpawn in the scene, this registration does nothing and the session
            // never hears of the body.
            PlayerBodySpawn.OnLocalPlayerSpawn(OnPlayerBodySpawn);

            SpawnManager = GetOrAddComponent<PlayerSpawnManager>();
            RespawnSequence = GetOrAddComponent<RespawnSequence>();
            CompleteSequence = GetOrAddComponent<CompleteSequence>();
            GameOverSequence = GetOrAddComponent<GameOverSequence>();

            Timer = GetOrAddComponent<MissionTimer>();
        }

        /// <summary>
        /// Checks with Unity's ==, not ??: a component missing from the object may come back as a
        /// placeholder that only == takes for null.
        /// </summary>
        T GetOrAddComponent<T>() where T : Component
        {
            var component = GetComponent<T>();
            if (component == null) component = gameObject.AddComponent<T>();
            return component;
        }

        protected virtual void OnPlayerBodySpawn(LocalPlayer player)
        {
            this.player = player;
            this.player.Shoot.SetAmmo(AmmoCount);
            this.player.Health.OnPlayerDead += OnPlayerDead;
        }

        /// <summary>
        /// source_id is the id that PlayerHealth received with the fatal hit.
        /// </summary>
        protected virtual void OnPlayerDead(LocalPlayer player, int source_id)
        {
            AnalyticsApi.LogEvent(gameObject.name, "player.dead", "source", source_id.ToString());

            InstantiatePlayerDeathPrefab(player.transform.position+Vector3.up, player.transform.rotation);
            RespawnSequence.Exec(player);
        }

        public void InstantiatePlayerDeathPrefab(Vector3 pos, Quaternion rot)
        {
            // An empty name switches the death effect off.
            if (!string.IsNullOrEmpty(PlayerDeathPrefabName))
            {
                PoolItem item = PoolManager.Pool(PlayerDeathPrefabName);
                item.Activate(pos, rot);
                item.AutoRelease(1);
            }
        }

        bool is_completed;

        public void Complete()
        {
            // The flag makes Complete idempotent, so several triggers in one mission run
            // CompleteSequence only once.
            if (is_completed) return;
            is_completed = true;
            CompleteSequence.Exec();
        }
    }
    
}
