/*
 * Team data on a body: its team id and the renderers that get the team's texture.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Oblerio
{
	public class TeamPlayer : NetworkComponent
	{
		public Renderer[] BodyRenders;
		[HideInInspector]
		public RoomObjectID TeamID;
	}
}
