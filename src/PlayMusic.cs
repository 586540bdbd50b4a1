/*
 * Waits one frame, then plays the named track through MusicManager, or stops the music when the
 * name is empty.
 */
using UnityEngine;
using System.Collections;

namespace Oblerio
{
	public class PlayMusic : MonoBehaviour
	{
		public string Name;

		IEnumerator Start()
		{
			// MusicManager registers itself in Start, so this wait lets it exist before Play
			// checks Instance.
			yield return null;

            if (string.IsNullOrEmpty(this.Name))
            {
                MusicManager.Stop();
                yield break;
            }

            MusicManager.Play(this.Name);
		}
	}
}
