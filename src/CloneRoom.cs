using UnityEngine;

namespace Oblerio {
  public class CloneRoom : MonoBehaviour {
    public GameObject Source;

    /// <summary>
    /// Places a copy of Source at this object's position and rotation when the scene loads.
    /// </summary>
    void Awake() {
      GameObject obj = (GameObject) Instantiate(Source, transform.position, transform.rotation);
    }
  }
}
