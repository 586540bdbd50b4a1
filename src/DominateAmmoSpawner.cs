/*
 * Ammo spawner tied to the parent dominate room. It spawns on capture when SpawnOnCapture is set,
 * releases its pickup when the room is restored, and at other times spawns only if the room is
 * captured or SpawnNonCaptured is set.
 */
using UnityEngine;

namespace Oblerio
{
    public class DominateAmmoSpawner : AmmoPickupSpawnerOnEmpty
    {
        DominateRoom room;

        public bool SpawnNonCaptured;
        public bool SpawnOnCapture = true;

        protected override void Awake()
        {
            base.Awake();
            room = GetComponentInParent<DominateRoom>();
            room.OnCaptured += Room_OnCaptured;
            room.OnRestored += Room_OnRestored;
        }

        private void Room_OnCaptured(DominateRoom room)
        {
            if (SpawnOnCapture)
                Spawn();
        }

        private void Room_OnRestored(DominateRoom room)
        {
            ReleasePickup();
        }

        public override void Spawn()
        {
            if (room.IsCaptured || SpawnNonCaptured)
                base.Spawn();
        }
    }
}
