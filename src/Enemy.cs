/*
 * Pooled enemy whose health is reset on each activation, which learns the player body once it
 * spawns and exposes a Destroyed event. Subclasses call ApplyDamage to lose health and call OnDead
 * when they die. OnDead notifies the Destroyed listeners once, raises the "enemy.death" bus event
 * and returns the enemy to the pool. Release then clears the player and the listeners.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Oblerio
{
    public class Enemy : PoolItem {

        public event Action<Enemy> Destroyed;

        public float BaseHealth;
        [HideInInspector]
        public float Health;
        public Vector3 DropPos;

        protected Player player;

        public bool UseInCombo = true;
 
        public override void Activate()
        {
            base.Activate();
            Health = BaseHealth;
            var spawner = Object.FindObjectOfType<PlayerBodySpawn>();
            // Needs a PlayerBodySpawn in the scene to register the spawn callback.
            spawner.OnSpawn(OnPlayerSpawned);
        }

        public override void Release()
        {
            base.Release();
            player = null;
            Destroyed = null;
        }

        protected virtual void OnPlayerSpawned(Player player)
        {
            this.player = player;
        }

        protected bool ApplyDamage(float amount)
        {
            // Returns true only on the hit that takes health from above zero to zero or below. For
            // example, Health 3 and damage 5 gives -2, which is clamped to 0, and the call returns
            // true. Later hits return false.
            if (Health <= 0) return false;
            
            Health -= amount;

            if (Health > 0)
            {
                return false;
            } 
            else
            {
                if(Health < 0) Health = 0;

                return true;
            }
        }

        public virtual void OnDead()
        {
            if (Destroyed != null)
            {
                Destroyed(this);
                Destroyed = null;
            }
            
            EventBus.Trigger("enemy.death", this);
            Release();
        }
    }
}
