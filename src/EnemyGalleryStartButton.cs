/*
 * On click, when neither this button nor the spawner is busy, shows the active color and waits
 * half a second. It then starts a spawner round and restores the inactive color one frame later.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Oblerio {
  public class EnemyGalleryStartButton : EnemyGalleryButton {
    bool is_enabled = true;

    protected override void OnClick() {
      if (is_enabled && Spawner.IsEnabled) {
        is_enabled = false;
        StartCoroutine(Spawn());
      }
    }

    IEnumerator Spawn() {
      Background.color = Spawner.ActiveColor;
      yield return new WaitForSeconds(0.5f);
      Spawner.Spawn();
      yield return null;
      is_enabled = true;
      Background.color = Spawner.InactiveColor;
    }

  } // EnemyGalleryStartButton

} // Oblerio
