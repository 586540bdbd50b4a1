using UnityEngine;

namespace Oblerio
{
	/// <summary>
	/// Marks a pickup's physics box; the ammo spawners disable it while the pickup waits frozen.
	/// </summary>
	public class PhysicsBox : MonoBehaviour
	{
	}
}
