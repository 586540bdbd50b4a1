/*
 * Spins each slice about its Z axis at a random speed and gives it a random white transparency,
 * both chosen once at Start.
 */
using Oblerio;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class RotateSlices : MonoBehaviour
    {
        public Vector2 AlphaRange = new Vector2(0, 0.5f);
        public Vector2 SpeedRange = new Vector2(-100, 100);

        private float speed;

        void Start()
        {
            speed = UnityEngine.Random.Range(SpeedRange.x, SpeedRange.y);
            // Renderer.material gives this renderer its own material copy, so each slice keeps its
            // own alpha.
            GetComponent<Renderer>().material.color = new Color(1, 1, 1, UnityEngine.Random.Range(AlphaRange.x, AlphaRange.y));
        }

        void Update()
        {
            transform.Rotate(new Vector3(0, 0, Time.deltaTime * speed));
        }
    }
}
