/*
 * On Awake, places one copy of Source at this object's position and rotation.
 */
using UnityEngine;

namespace Oblerio {
  public class CloneRoom : MonoBehaviour {
    public GameObject Source;

    void Awake() {
      Instantiate(Source, transform.position, transform.rotation);
    }
  }
}
