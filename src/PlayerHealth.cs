/*
 * Holds the local player's health, takes hits from local callers and from ApplyHit network
 * messages, and raises events when health changes or reaches zero. A hit clamps health at zero,
 * pushes the body along the hit direction at the hit point and flashes the hit marker. If health
 * reaches zero, it raises OnPlayerDead with the hit's source id.
 */
using System;
using UnityEngine;

namespace Oblerio
{
    public class PlayerHealth : NetworkComponent, IHitHandler
    {
        public event Action<LocalPlayer, int> OnPlayerHealthChanged;
        public event Action<LocalPlayer, int> OnPlayerDead;

        private Rigidbody rigidbody;
        private PlayerHitMarker hit_marker;
        private LocalPlayer player;
        public int HealthAmount = 10;

        void Start()
        {
            rigidbody = GetComponent<Rigidbody>();
            hit_marker = GetComponent<PlayerHitMarker>();
            player = GetComponent<LocalPlayer>();

            // Network hits are read as source id, type, source, direction, point and damage, so
            // the sender must write them in that order.
            net.AddMessageHandler(NetworkMessageType.ApplyHit, OnPlayerHit);
        }

        public void AddHealth(int amount)
        {
            // Adds to the current amount through Restore, so listeners are told, and no upper cap
            // applies.
            Restore(HealthAmount + amount);
        }

        // restore health on respawning
        public void Restore(int amount = 10)
        {
            HealthAmount = amount;
            if (OnPlayerHealthChanged != null) OnPlayerHealthChanged(player, HealthAmount);
        }

        public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int damage_amount)
        {
            // Hits on a player at zero health are ignored, so death fires once until Restore.
            if (HealthAmount == 0) return false;

            if (HealthAmount < damage_amount)
            {
                HealthAmount = 0;
            }
            else
            {
                HealthAmount -= damage_amount;
            }

            rigidbody.AddForceAtPosition(direction * 5, point, ForceMode.Impulse);

            hit_marker.Hit();

            if (OnPlayerHealthChanged != null) OnPlayerHealthChanged(player, HealthAmount);
            if (HealthAmount == 0)
            {
                Dead(source_id);
                return true;
            }
            return false;
        }

        void OnPlayerHit(PlayerInfo pi, NetworkMessageType type, TpsNetworkReader reader)
        {
            var source_id = reader.ReadInt32();
            var source_type = (HitSourceType)reader.ReadInt32();
            var source = reader.ReadVector3();
            var direction = reader.ReadVector3();
            var point = reader.ReadVector3();
            var damage_amount = reader.ReadInt32();
            // Negative damage is dropped, so a message cannot heal.
            if (damage_amount < 0) return;

            var dead = ApplyHit(
                source_id, 
                source_type, 
                source, 
                direction, 
                point, 
                damage_amount);
        }

        void Dead(int source_id)
        {
            if (OnPlayerDead!= null)OnPlayerDead(player, source_id);
        }
    }
}
