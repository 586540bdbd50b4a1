/*
 * On completion, saves the time, logs and stops the timer, slows game time for half a second and
 * then freezes it. It then shows the complete panel, whose continue changes the scene.
 */
using System.Collections;
using UnityEngine;

namespace Oblerio {
  public class Survive02CompleteSequence : CompleteSequence {
    protected override IEnumerator OnExec() {
      SaveTime();
      LogEvent();
      
      session.Timer.Stop();
      GameTime.Scale = 0.1f;
      yield return new WaitForSeconds(0.5f);
      GameTime.Scale = 0f;
      Survive02CompleteCanvas.Complete(Continue);
      yield return false;
    }

    void Continue() {
      CreateMissionCompleteParams();
      ChangeScene();
    }
  } // Survive02CompleteSequence

} // Oblerio
