/*
 * Respawn that starts a fade-out one second in, runs the base respawn, then fades back in; the
 * fade-out runs alongside the base sequence rather than before it.
 */
using System.Collections;
using UnityEngine;

namespace Oblerio
{
    public class DominateRespawnSequence : RespawnSequence
    {
        protected override IEnumerator exec(LocalPlayer player, float timeout)
        {
            StartCoroutine(FadeOut());
            yield return base.exec(player, timeout);

            Fade.FadeIn();
        }

        IEnumerator FadeOut()
        {
            yield return new WaitForSeconds(1);
            Fade.FadeOut(null);
        }
    }
}
