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
            base.Awake();

            session = GetComponent<DominateGameSession>();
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
