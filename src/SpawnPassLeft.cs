/*
 * Spawn room that sets its Name to PassLeft when it awakes.
 */
using UnityEngine;

namespace Oblerio {
  public class SpawnPassLeft : SpawnRoom {
    protected override void Awake() {
      base.Awake();
      Name = "PassLeft";
    }
  }

} // Oblerio
