/*
 * Raises the spawn platform while the base respawn sequence runs, then lowers it again once that
 * sequence finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio {
  public class Survive01RespawnSequence : RespawnSequence {
    protected override IEnumerator exec(LocalPlayer player, float timeout) {
      var ses = session as Survive01GameSession;
      StartCoroutine(ses.MoveUp());
      yield return base.exec(player, timeout);
      StartCoroutine(ses.MoveDown());
    }
  }

} // Oblerio
