/*
 * Tags a spawn point with the team that respawns there; the team spawn manager collects these.
 */
using UnityEngine;

namespace Oblerio
{
    public class TeamSpawnPoint : MonoBehaviour
    {
        public RoomObjectID TeamID;
    }
}
