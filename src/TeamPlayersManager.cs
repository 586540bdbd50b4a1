/*
 * Adds nothing to PlayersManager and is used as a separate component type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
	public class TeamPlayersManager : PlayersManager
	{
	}
}
