/*
 * Switches the attached Camera off for the first frame, then back on after one yield in Start.
 */
using UnityEngine;
using System.Collections;

namespace Oblerio
{
    public class AimCamera : MonoBehaviour
    {
        IEnumerator Start()
        {
            var cam = GetComponent<Camera> ();
            cam.enabled = false;
            yield return null;
            cam.enabled = true;
        }
    }
}
