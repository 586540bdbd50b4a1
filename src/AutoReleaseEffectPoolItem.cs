/*
 * Pooled effect that, on each activation, starts the timed auto-release, plays any ParticleSystem
 * on this object, and pools a separately named sound object at its position.
 */
using UnityEngine;

namespace Oblerio
{
	public class AutoReleaseEffectPoolItem : AutoReleasePoolItem
	{
		/// <summary>
		/// Looked up once in Awake; null when the object has no ParticleSystem, in which case only
		/// the sound is pooled.
		/// </summary>
		ParticleSystem particles;
		public string SoundName;

		void Awake()
		{
			particles = GetComponent<ParticleSystem>();
		}

		public override void Activate()
		{
			base.Activate();

			if (particles != null)
				particles.Play();

			// The sound is a separate pooled item, so it runs on its own release schedule rather
			// than this effect's Timeout.
			if(!string.IsNullOrEmpty(SoundName))
				PoolManager.Pool(SoundName, transform.position, Quaternion.identity);
		}
	}
}
