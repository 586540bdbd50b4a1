/*
 * Moves the spawn platform between its start position and 1.6 units below it. Awake records both
 * positions and starts MoveDown, which waits four seconds and then lowers the platform over about
 * three seconds. MoveUp raises it over about one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio {
  public class Survive01GameSession : SurviveGameSession {
    public Rigidbody SpawnPlatform;
    Vector3 SpawnPlatformPos1,
            SpawnPlatformPos2;

    protected override void Awake() {
      base.Awake();
      SpawnPlatformPos1 = SpawnPlatform.transform.position;
      SpawnPlatformPos2 = SpawnPlatform.transform.position + Vector3.up * -1.6f;

      StartCoroutine(MoveDown());
    }

    public IEnumerator MoveUp() {      
      for (var i = 0f; i < 1f; i += Time.deltaTime) {
        SpawnPlatform.MovePosition(Vector3.Lerp(SpawnPlatformPos2, SpawnPlatformPos1, i));
        yield return null;
      }
    }

    public IEnumerator MoveDown() {
      yield return new WaitForSeconds(4f);
      for (var i = 0f; i < 1f; i += Time.deltaTime/3f) {
        SpawnPlatform.MovePosition(Vector3.Lerp(SpawnPlatformPos1, SpawnPlatformPos2, i));
        yield return null;
      }
      
    }
  }

} // Oblerio
