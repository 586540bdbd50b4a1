/*
 * Appends the app version to a label, lets one frame pass so the label renders, then moves on to
 * the next scene.
 */
using Oblerio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class ResetScene : MonoBehaviour
    {
        public Text VersionText;
        System.Collections.IEnumerator Start()
        {
            VersionText.text += "\nv" + Application.version;
            yield return null;
            Game.NextScene();
        }
    }
}
