/*
 * Final dominate room. Once its core is destroyed it waits half a second, kills each enemy still
 * spawned with a 999-damage player hit, 0.1 seconds apart, then after another second completes the
 * game session.
 */
using System.Collections;

namespace Oblerio
{
    public class DominateFinalRoom : DominateRoom
    {
        protected override void OnCoreDestroyed(DominateCore core)
        {
            base.OnCoreDestroyed(core);

            StartCoroutine(Complete());
        }

        IEnumerator Complete()
        {
            yield return new UnityEngine.WaitForSeconds(0.5f);

            foreach (var spawner in EnemySpawners)
            {
                if (spawner.SpawnedEnemy != null)
                {
                    var hit = spawner.SpawnedEnemy.GetComponent<IHitHandler>();

                    if (hit != null)
                    {
                        hit.ApplyHit(0, HitSourceType.PlayerShoot, UnityEngine.Vector3.zero, UnityEngine.Vector3.zero, UnityEngine.Vector3.zero, 999);
                        // The wait follows only enemies that have a hit handler, so enemies
                        // without one add no delay.
                        yield return new UnityEngine.WaitForSeconds(0.1f);
                    }
                }
            }

            yield return new UnityEngine.WaitForSeconds(1);

            FindObjectOfType<GameSession>().Complete();
        }
    }
}
