/*
 * Keeps a five-step volume level per mixer channel, maps each step to a mixer value and a
 * percentage, and stores steps in PlayerPrefs under the channel name. RestoreVolume loads the
 * mixer and applies a saved step. ChangeVolume writes to that mixer, so a Restore call must come
 * first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Oblerio
{
    public class VolumeSettings
    {
        public enum VolumeType
        {
            MusicVolume,
            EffectsVolume
        }

        static AudioMixer AudioMixer;

        /// <summary>
        /// The index is the step: 0 is the lowest value and 4 the highest, which both channels
        /// start at.
        /// </summary>
        static float[] VolumeSteps = new float[] { -100.0f, -25.0f, -12.0f, -6.0f, 0 };

        static Dictionary<string, int> current_volume_step = new Dictionary<string, int>() { 
            { VolumeType.MusicVolume.ToString() , VolumeSteps.Length-1},
            { VolumeType.EffectsVolume.ToString(), VolumeSteps.Length-1 },
        };

        static public void RestoreMusicVolume()
        {
            RestoreVolume(VolumeType.MusicVolume.ToString());
        }

        static public void RestoreEffectsVolume()
        {
            RestoreVolume(VolumeType.EffectsVolume.ToString());
        }

        static public void RestoreVolume(string name)
        {
            if (AudioMixer == null)
            {
                // Loaded once from Resources and kept for all later calls.
                AudioMixer = Resources.Load<AudioMixer>("HardcodeMixer");
            }

            // With no saved step, the channel keeps its in-memory step and the mixer is not
            // touched.
            if (PlayerPrefs.HasKey(name))
            {
                current_volume_step[name] = PlayerPrefs.GetInt(name);

                float volume = VolumeSteps[current_volume_step[name]];
                AudioMixer.SetFloat(name, volume);
            }
        }


        static public int GetVolumePercentage(string name)
        {
            // Step times 25, so steps 0 to 4 give 0 to 100; unknown names report 100.
            if (current_volume_step.ContainsKey(name))
                return current_volume_step[name] * 25;

            return 100;
        }

        static public int ChangeVolume(string name, int delta)
        {
            // The name must already be a key or the indexer throws; the sum is then clamped to 0
            // to 4. Example: step 4 plus -1 gives 3, a mixer value of -6 and 75 percent.
            current_volume_step[name] += delta;

            if (current_volume_step[name] > VolumeSteps.Length - 1)
            {
                current_volume_step[name] = VolumeSteps.Length - 1;
            }

            if (current_volume_step[name] < 0)
            {
                current_volume_step[name] = 0;
            }

            float volume = VolumeSteps[current_volume_step[name]];
            AudioMixer.SetFloat(name, volume);
            PlayerPrefs.SetInt(name, current_volume_step[name]);
            PlayerPrefs.Save();

            return GetVolumePercentage(name);
        }


    }
}
