/*
 * Holds a level number and a set of spawners, and its Start is empty.
 */
using UnityEngine;

namespace Oblerio {
  public class WonderBoxChallenge : MonoBehaviour {
    public int Level;
    public GameObjectSpawner[] WonderBoxes;

    void Start() {

    }

  }
}
