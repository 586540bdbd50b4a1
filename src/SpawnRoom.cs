/*
 * Spawn marker for a room. Subclasses set Name in Awake, and RoomLoaded moves the given room to
 * this marker's position and rotation.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Oblerio {
  public class SpawnRoom : MonoBehaviour {
    [HideInInspector] public string Name;
    public Mesh RoomMesh;

    protected virtual void Awake() {
      
    }

    public virtual void RoomLoaded(Room room) {
      room.transform.position = transform.position;
      room.transform.rotation = transform.rotation;
    }
    
  }

} // Oblerio
