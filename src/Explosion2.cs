/*
 * Plays an expanding shockwave. Activate starts Animate, which plays every child particle system
 * and then, over about one second, raises the material's _Level and the scale together from 0.
 * Midway, _Level is 0.5 and the scale is half of Scale.
 */
using System.Collections;
using UnityEngine;

namespace Oblerio
{
    public class Explosion2 : Explosion
    {
        public float Scale;
        public float LineWidth;

        public override void Activate()
        {
            base.Activate();
            StartCoroutine(Animate());
        }

        IEnumerator Animate()
        {
            var wave_mat = GetComponent<Renderer>().material;

            var particles = GetComponentsInChildren<ParticleSystem>();

            foreach (var p in particles)
            {
                p.Play();
            }
            for (float i = 0.0f; i <= 1.0f; i += Time.deltaTime)
            {
                wave_mat.SetFloat("_Level", i);
                transform.localScale = Vector3.one * i * Scale;
                yield return null;
            }
        }
    }
}
