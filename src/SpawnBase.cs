/*
 * Holds scene references for a spawn base: lives label, spawn point and model.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio {

  public class SpawnBase : MonoBehaviour {
    public Text LivesText;
    public Transform SpawnPoint;
    public GameObject Model;
  } // SpawnBase

}
