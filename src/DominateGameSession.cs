/*
 * Session that links its rooms in order, each to the one before it, and decides what a player
 * death costs. With an active door room, a death spends one of that room's lives. At zero the room
 * is restored and the previous room becomes active; if none remains, or no room was active, the
 * game is over.
 */
using UnityEngine;

namespace Oblerio
{
    public class DominateGameSession : GameSession
    {
        public DominateRoom[] Rooms;

        public DominateRoom ActiveRoom;

        protected override void Awake()
        {
            base.Awake();

            DominateRoom prev = null;

            foreach (var room in Rooms)
            {
                room.PrevRoom = prev;
                prev = room;
            }
        }

        protected override void OnPlayerDead(LocalPlayer player, int source_id)
        {
            var room = (DominateDoorRoom)ActiveRoom;

            if (room == null)
            {
                GameOverSequence.Exec(player);
                return;

            }

            room.CurrentLives--;
            room.SpawnBase.LivesText.text = "0" + room.CurrentLives;
            room.gameObject.name = "Room (" + room.CurrentLives + ")";

            // e.g. with 1 life left, this death makes it 0, the room is restored and respawning
            // moves to the previous room.
            if (room.CurrentLives == 0)
            {
                room.Restore();
                ActiveRoom = room.PrevRoom;

                room = (DominateDoorRoom)ActiveRoom;
            }

            if (room == null)
            {
                GameOverSequence.Exec(player);
            }
            else
                base.OnPlayerDead(player, source_id);
        }
    }
}
