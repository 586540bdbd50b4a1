/*
 * Plays the named sound once at this object's position when the object starts.
 */
using UnityEngine;

namespace Oblerio
{
	public class PlaySound : MonoBehaviour 
	{
		public string Name;

		void Start()
		{
			SoundManager.Play(this.Name, transform.position);
		}
	}
}
