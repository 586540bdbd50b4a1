/*
 * Menu button that moves one volume channel a step up or down and shows the new percentage;
 * changes to the effects channel are followed by a sample sound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class VolumeChangeButton : MenuButton
    {
        public VolumeSettings.VolumeType VolumeType;
        public int VolumeDelta;

        public Text VolumeText;

        /// <summary>
        /// Alignment uses the parent's position and facing rather than the button's own.
        /// </summary>
        public override Vector3 AlignPosition { get { return transform.parent.position; } }
        public override Vector3 AlignDirection { get { return transform.parent.forward; } }

        protected override void Start()
        {
            base.Start();
            // Only buttons with a positive delta fill in the starting percentage.
            if (VolumeDelta > 0)
            {
                VolumeText.text = VolumeSettings.GetVolumePercentage(VolumeType.ToString()) + "%";
            }
        }

        protected override void OnClick()
        {
            VolumeText.text = VolumeSettings.ChangeVolume(VolumeType.ToString(), VolumeDelta) + "%";

            if (VolumeType == VolumeSettings.VolumeType.EffectsVolume)
            {
                StartCoroutine(PlayEffectsSound());
            }
        }

        /// <summary>
        /// Waits two frames before playing the sample.
        /// </summary>
        System.Collections.IEnumerator PlayEffectsSound()
        {
            yield return null;
            yield return null;

            SoundManager.Play("gun1");
        }
    }
}
