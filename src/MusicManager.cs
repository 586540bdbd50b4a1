/*
 * Keeps one persistent music player that loads music prefabs from Resources by name, caches their
 * AudioSources under its own transform and plays one of them at a time. The first instance to
 * reach Start becomes the static Instance and survives scene loads, and later copies destroy
 * themselves. Play stops the previously active source before starting the new one, and Stop
 * silences and clears it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio
{
    public class MusicManager : MonoBehaviour
    {
        //-------- static ----------//

        static MusicManager Instance;

        //-------- class ----------//

        AudioSource active_source;

        /// <summary>
        /// Maps a resource name to the AudioSource created for it, so each track prefab is
        /// instantiated on first use and reused on later calls.
        /// </summary>
        Dictionary<string, AudioSource> sources = new Dictionary<string, AudioSource>();

        void Start()
        {
            if (MusicManager.Instance != null)
            {
                Destroy(this.gameObject);
                return;
            }

            MusicManager.Instance = this;
            DontDestroyOnLoad(this.gameObject);
            // Only the surviving instance restores the volume, after it has registered itself.
            VolumeSettings.RestoreMusicVolume();
        }

        //-------- static ----------//

        public static void Play(string name)
        {
            if (MusicManager.Instance == null || name == null)
                return;

            // Returns null when the resource is missing or has no AudioSource; in both cases the
            // current track keeps playing.
            var source = GetAudioSource(name);

            if (source == null)
                return;

            // The previous track is stopped only when it differs from the requested one, so asking
            // again for the running track leaves it playing without a restart.
            if (MusicManager.Instance.active_source != null && MusicManager.Instance.active_source != source && MusicManager.Instance.active_source.isPlaying)
                MusicManager.Instance.active_source.Stop();

            if (!source.isPlaying)
                source.Play();

            MusicManager.Instance.active_source = source;
        }

        /// <summary>
        /// Reads Instance without a null check; Play checks it before calling.
        /// </summary>
        static AudioSource GetAudioSource(string name)
        {
            if (Instance.sources.ContainsKey(name))
                return Instance.sources[name];

            var prefab = Resources.Load<GameObject>(name);

            if (prefab == null)
            {
                Debug.LogError("[MusicManager.GetAudioSource] Resource not found: " + name);
                return null;
            }

            var inst = Instantiate(prefab);
            // Parenting under the persistent manager keeps the track object alive across scene
            // loads.
            inst.transform.SetParent(MusicManager.Instance.transform);
            var source = inst.GetComponent<AudioSource>();

            if (source != null)
                Instance.sources.Add(name, source);

            return source;
        }

        public static void Stop()
        {
            if (MusicManager.Instance != null)
            {
                if (MusicManager.Instance.active_source != null && MusicManager.Instance.active_source.isPlaying)
                    MusicManager.Instance.active_source.Stop();

                // Cleared even if nothing was playing, so the next Play has no stale source to
                // stop.
                MusicManager.Instance.active_source = null;
            }
        }
    }
}
