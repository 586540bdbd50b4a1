using System;
using UnityEngine;

namespace Oblerio
{
	/// <summary>
	/// Hands its trigger's enter on to a listener; a disabled proxy passes nothing on.
	/// </summary>
	public class TriggerProxy : MonoBehaviour
	{
		public event Action<TriggerProxy, GameObject> OnEnter;

		void OnTriggerEnter(Collider other)
		{
			if (enabled && OnEnter != null)
				OnEnter(this, other.gameObject);
		}
	}
}
