/*
 * Holds every Enemy under this object inactive for HoldTimeout seconds after Start, then activates
 * the enemies one per frame. The list is captured before deactivation, because inactive children
 * would otherwise be missed.
 */
using System.Collections;
using UnityEngine;

namespace Oblerio
{
    public class HoldEnemy05 : MonoBehaviour
    {
        public float HoldTimeout = 3;

        IEnumerator Start()
        {
            var bots = GetComponentsInChildren<Enemy>();
            foreach (var bot in bots)
                bot.gameObject.SetActive(false);

            yield return new WaitForSeconds(HoldTimeout);

            foreach (var bot in bots)
            {
                // Activate gives the enemy its health and its player.
                bot.Activate();
                yield return null;
            }
        }
    }
}
