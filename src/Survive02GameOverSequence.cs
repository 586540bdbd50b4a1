/*
 * On game over, hides the player body and spawns a death effect one unit above it. It then stops
 * the timer, slows and then freezes game time, and shows the game-over panel. Continuing restores
 * normal time and loads GameOverScene.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Oblerio {
  public class Survive02GameOverSequence : GameOverSequence {

    protected override IEnumerator OnExec(LocalPlayer player) {
      player.HideBody();
      session.InstantiatePlayerDeathPrefab(player.transform.position + Vector3.up, player.transform.rotation);

      session.Timer.Stop();
      GameTime.Scale = 0.1f;
      yield return new WaitForSeconds(0.5f);
      GameTime.Scale = 0f;
      Survive02CompleteCanvas.GameOver(Continue);
      yield return false;
    }

    void Continue() {
      GameTime.Scale = 1f;
      Game.ChangeScene(GameOverScene);
    }
  } // Survive02GameOverSequence

} // Oblerio
