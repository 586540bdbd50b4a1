/*
 * Spawn room that sets its Name to Room2 when it awakes.
 */
using UnityEngine;

namespace Oblerio {
  public class SpawnRoom2 : SpawnRoom {
    

    protected override void Awake() {
      base.Awake();
      Name = "Room2";
    }
  }

} // Oblerio
