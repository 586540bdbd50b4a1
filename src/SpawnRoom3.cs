/*
 * Spawn room that sets its Name to Room3 when it awakes.
 */
using UnityEngine;

namespace Oblerio {
  public class SpawnRoom3 : SpawnRoom {
    protected override void Awake() {
      base.Awake();
      Name = "Room3";
    }
  }

} // Oblerio
