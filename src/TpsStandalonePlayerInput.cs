/*
 * Standalone input singleton: a duplicate stops after DestroyIfCopy, and the survivor persists
 * across scenes and builds its TpsPlayerActions set.
 */
using UnityEngine;

namespace Oblerio
{
	public class TpsStandalonePlayerInput : StandalonePlayerInput
	{
		void Awake()
		{
			if (DestroyIfCopy())
				return;
			DontDestroyOnLoad(this.gameObject);
			action_set = new TpsPlayerActions(this);
		}
	}
}
