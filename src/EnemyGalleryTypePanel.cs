/*
 * Component with an empty Start, adding no behavior of its own.
 */
using UnityEngine;

namespace Oblerio {
  public class EnemyGalleryTypePanel : MonoBehaviour {

    void Start() {

    }
  }

}
