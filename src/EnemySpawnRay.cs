/*
 * Pooled line effect from a point to a newly spawned enemy. For half a second it follows the
 * enemy's drop position and scrolls the line texture, then releases itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio
{
    public class EnemySpawnRay : PoolItem
    {
        public LineRenderer Line;

        private float timeout;

        static Vector2 EnemySpawnLineOffset = new Vector2(-3, 0);
        public void Track(Vector3 pos1, Enemy enemy)
        {
            Activate();
            Line.SetPosition(0, pos1);
            StartCoroutine(track(enemy));
        }

        IEnumerator track(Enemy enemy)
        {
            timeout = 0.5f;
            while (timeout > 0)
            {
                Line.SetPosition(1, enemy.transform.position + enemy.DropPos);
                // The offset changes on the shared material, so every line using that material
                // scrolls together.
                Line.sharedMaterial.mainTextureOffset += EnemySpawnLineOffset * Time.deltaTime;
                timeout -= Time.deltaTime;

                yield return null;
            }
            Release();
        }

    }
}
