using UnityEngine;

namespace Oblerio
{
    /// <summary>
    /// Respawns at the active captured room, otherwise at the default point.
    /// </summary>
    public class DominateSpawnManager : PlayerSpawnManager
    {
        private DominateGameSession session;

        protected override void Awake()
        {
            // Set first: base.Awake calls back at once when the player body already exists.
            session = GetComponent<DominateGameSession>();

            base.Awake();
        }

        protected override Transform GetSpawnPoint()
        {
            if (session.ActiveRoom != null)
                return (session.ActiveRoom as DominateDoorRoom).SpawnBase.SpawnPoint;
            else
                return base.GetSpawnPoint();
        }
    }
}
