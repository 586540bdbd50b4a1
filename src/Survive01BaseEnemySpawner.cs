/*
 * Keeps up to ActiveCountLimit enemies alive, and the cap grows by a shrinking step after each
 * kill. After a wait of 1, 4 or 8 seconds, picked by the current cap, spawn tops up with
 * spawn_one. A kill that finds no refill running starts another one.
 */
using UnityEngine;
using System.Collections;

namespace Oblerio {
  public class Survive01BaseEnemySpawner : Survive01EnemySpawner {
    Coroutine spawn_coroutine;
    WaitForSeconds wait1, wait2, wait3;
    int active_count;
    public float ActiveCountLimit = 1f;
    protected override void Start() {
      base.Start();
      wait1 = new WaitForSeconds(1.0f);
      wait2 = new WaitForSeconds(4.0f);
      wait3 = new WaitForSeconds(8.0f);
      spawn_coroutine = StartCoroutine(spawn());
    }

    void OnEnable() {
      // Deactivation stopped any refill and released every enemy, so once started it fills up again.
      if (spawn_points != null) {
        active_count = 0;
        spawn_coroutine = StartCoroutine(spawn());
      }
    }

    IEnumerator spawn() {
      if (ActiveCountLimit < 3f) {
        yield return wait1;
      } else if (ActiveCountLimit < 6f) {
        yield return wait2;
      } else {
        yield return wait3;
      }
      Vector3 point = Vector3.zero;
      float distance = 0f;
      while (active_count < (int)ActiveCountLimit) {
        active_count++;
        spawn_one();
      }

      spawn_coroutine = null;
    }

    protected override void OnDestroyed(Enemy enemy) {
      base.OnDestroyed(enemy);
      active_count--;
      // Example: from 1 the cap goes to 1.5, 1.83, then 2.11, so a second enemy at a time appears
      // only after the third kill.
      ActiveCountLimit += 0.5f / ActiveCountLimit;

      if (enabled && gameObject.activeInHierarchy && spawn_coroutine == null) {
        spawn_coroutine = StartCoroutine(spawn());
      }
    }
  } // Survive01BaseEnemySpawner
  
} // Oblerio
