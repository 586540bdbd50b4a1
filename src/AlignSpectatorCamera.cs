using UnityEngine;

namespace Oblerio
{
	/// <summary>
	/// On a remote body; starts disabled. While enabled it keeps the spectator's camera on this
	/// player.
	/// </summary>
	public class AlignSpectatorCamera : MonoBehaviour
	{
		void Awake()
		{
			enabled = false;
		}
	}
}
