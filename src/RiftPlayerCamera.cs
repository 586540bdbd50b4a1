/*
 * After the base Start, sets the child Camera's field of view to FOV if FOV is positive; zero
 * keeps the prefab's value.
 */
using UnityEngine;
using System.Collections;

namespace Oblerio
{
	public class RiftPlayerCamera : PlayerCamera
	{
        public float FOV;

        protected override IEnumerator Start()
        {
            yield return base.Start();
            if (FOV > 0)
            {
                var cam = GetComponentInChildren<Camera>();
                cam.fieldOfView = FOV;
            }
        }
    }
}
