/*
 * Plays named sound effects from prefabs loaded from Resources, with one cached AudioSource per
 * name parented under the manager. Play moves that source to the requested position and restarts
 * it, so each name plays as a single voice at a time. PlayRandom picks a random name or clip from
 * an array. Unlike MusicManager, Awake lets each new object replace Instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio
{
	/// <summary>
	/// ЗВУКИ -> ИМЕНА -> ЭФФЕКТЫ
	/// SOUNDS -> NAMES -> EFFECTS
	/// </summary>
	public class SoundManager : MonoBehaviour 
	{
		//-------- static ----------//

		public static SoundManager Instance;

		//-------- class ----------//

		Dictionary<string, AudioSource> sources = new Dictionary<string, AudioSource>();

		void Awake()
		{
			SoundManager.Instance = this;
			VolumeSettings.RestoreEffectsVolume();
		}

		//-------- static ----------//

		public static void Play(string name)
		{
			// Without a position the sound is placed at the world origin.
			Play(name, Vector3.zero);
		}

		public static void Play(string name, Vector3 pos)
		{
			// A missing manager or an empty name is ignored with no log.
			if (SoundManager.Instance == null || string.IsNullOrEmpty(name))
				return;

			var asource = GetAudioSource(name);

			if(asource != null)
			{
				asource.transform.position = pos;
				// Calling Play on a source that is already playing restarts it from the beginning.
				asource.Play();
			}
		}

		public static void PlayRandom(Vector3 pos, string[] sounds)
		{
			if (sounds.Length == 0)
				return;

			// The int overload of Random.Range excludes the upper bound, so i runs from 0 to
			// Length - 1.
			var i = Random.Range(0, sounds.Length);
			Play(sounds[i], pos);
		}

		public static void PlayRandom(AudioSource source, AudioClip[] clips)
		{
			if (clips.Length == 0)
				return;

			int i = Random.Range(0, clips.Length);
			// PlayOneShot lets clips overlap on the given source instead of restarting it, and
			// this overload does not need the manager.
			source.PlayOneShot(clips[i]);
		}

		static AudioSource GetAudioSource(string name)
		{
			if (Instance.sources.ContainsKey(name))
				return Instance.sources[name];

			var prefab = Resources.Load<GameObject>(name);

			if(prefab == null)
			{
				Debug.LogError("[SoundManager.GetAudioSource] Resource not found: " + name);
				return null;
			}

			var inst = Instantiate<GameObject>(prefab);
			inst.transform.SetParent(SoundManager.Instance.transform);
			var source = inst.GetComponent<AudioSource>();

			// Only sources that were found are cached; the missing-resource case has already
			// logged and returned.
			if (source != null)
				Instance.sources.Add(name, source);

			return source;
		}
	}
}
