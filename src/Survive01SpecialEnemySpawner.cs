/*
 * Spawns one enemy whenever the session's picked-up point count equals an entry of SpawnAtPoints,
 * so a value listed twice spawns two.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Oblerio {
  public class Survive01SpecialEnemySpawner : Survive01EnemySpawner {
    public int[] SpawnAtPoints;

    protected override void Start() {
      base.Start();
      session.OnPointPickuped += Session_OnPointPickuped;
    }

    void Session_OnPointPickuped() {
      foreach(var spawn_point in SpawnAtPoints) {
        if (spawn_point == session.PointCountPickuped) {
          spawn_one();
        }
      }
    }
  }

} // Oblerio
