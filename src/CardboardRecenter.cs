/*
 * Recenters the VR view one frame after the object starts. It uses Unity's input tracking when a
 * VR device is present, and the Cardboard SDK otherwise.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.VR;

namespace Oblerio
{
    public class CardboardRecenter : MonoBehaviour
    {
        IEnumerator Start()
        {
            yield return null;
            VRTools.Recenter();
        }
    }

    public class VRTools
    {
        public static void Recenter()
        {
            if (VRDevice.isPresent) InputTracking.Recenter();
            else if(Cardboard.SDK != null) Cardboard.SDK.Recenter();
        }
    }
}
