/*
 * Team type used by team deathmatch; it adds nothing to Team.
 */
using UnityEngine;

namespace Oblerio
{
    public class TeamDeathMatchTeam : Team
    {

    }
}
