/*
 * Component that holds a team id as a plain field.
 */
using UnityEngine;

namespace Oblerio
{
	public class CaptureTheFlagReconnectParams : MonoBehaviour
	{
		public RoomObjectID TeamID;
	}
}
