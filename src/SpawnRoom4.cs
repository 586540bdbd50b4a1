/*
 * Spawn room that sets its Name to Room4 when it awakes.
 */
using UnityEngine;

namespace Oblerio {
  public class SpawnRoom4 : SpawnRoom {
    protected override void Awake() {
      base.Awake();
      Name = "Room4";
    }
  }

} // Oblerio
