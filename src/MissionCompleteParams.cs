/*
 * Holds the level name and time of a finished mission across scene loads. Create replaces any
 * existing holder with a fresh persistent one and leaves Level and Time for the caller to fill in.
 */
using UnityEngine;

namespace Oblerio { 
	public class MissionCompleteParams : MonoBehaviour {

		public string Level;
		public float Time;


		public static MissionCompleteParams Create()
		{
			MissionCompleteParams current = FindObjectOfType<MissionCompleteParams>();
			if (current != null)
			{
				GameObject.Destroy(current.gameObject);
			}

			GameObject go = new GameObject("MissionCompleteParams", typeof(MissionCompleteParams));
			GameObject.DontDestroyOnLoad(go);

			return go.GetComponent<MissionCompleteParams>();
		}
	}
}
