/*
 * Pooled one-shot sound: each activation plays its AudioSource and releases itself after the
 * clip's length in seconds.
 */
using UnityEngine;

namespace Oblerio
{
	public class SoundPoolItem : PoolItem
	{
		AudioSource audio;

		void Awake()
		{
			audio = GetComponent<AudioSource>();
		}

		public override void Activate()
		{
			base.Activate();

			audio.Play();

			AutoRelease(audio.clip.length);
		}
	}
}
