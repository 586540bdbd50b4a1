/*
 * Chooses respawn points that belong to the local player's team, and respawns the local player
 * when the players manager reports the local spawn.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Oblerio
{
    public class TeamPlayerSpawnManager : PlayerSpawnManager
    {
        PlayersManager Players;
        List<Transform> team_points;

        protected override void Awake()
        {
            base.Awake();

            Players = GetComponent<PlayersManager>();
            Players.OnLocalPlayerSpawn += OnLocalPlayerSpawn;
        }

        protected override Transform GetSpawnPoint()
        {
            // No point is returned before a team is chosen. The team's points are gathered once
            // and cached, so later calls reuse that first list.
            if (team_points == null && Players.TeamID == RoomObjectID.None) 
                return null;

            if (team_points == null)
            {
                team_points = new List<Transform>();
                var spawn_points = FindObjectsOfType<TeamSpawnPoint>();
                foreach (var point in spawn_points)
                {
                    if (point.TeamID == Players.TeamID)
                        team_points.Add(point.transform);
                }
            }

            // Random.Range with ints excludes the upper bound, so any index from 0 to Count-1 can
            // be picked.
            int index = Random.Range(0, team_points.Count);
            return team_points[index];
        }

        void OnLocalPlayerSpawn()
        {
            Respawn(Players.LocalPlayer.transform);
        }
    }
}
