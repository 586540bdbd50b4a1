/*
 * Hands out the player spawn points in Points in turn, going back to the first after the last one
 * is used.
 */
using UnityEngine;

namespace Oblerio {
  public class EnemyGalleryPlayerSpawnManager : PlayerSpawnManager {
    public Transform[] Points;
    int point_index;

    protected override Transform GetSpawnPoint() {
      var result = Points[point_index];
      point_index++;
      if (point_index == Points.Length) { point_index = 0; }
      return result;
    }
  } // EnemyGalleryPlayerSpawnManager

} // Oblerio
