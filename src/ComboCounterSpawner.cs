/*
 * In Awake, creates Prefab only when no KillComboCounter already exists in the scene.
 */
using UnityEngine;

namespace Oblerio
{
	public class ComboCounterSpawner : MonoBehaviour
	{
		public GameObject Prefab;

		void Awake()
		{
			var counter = FindObjectOfType<KillComboCounter> ();
			if (counter == null) {
				Instantiate (Prefab);
			}
		}
	}
}
