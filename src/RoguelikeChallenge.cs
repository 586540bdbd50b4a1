/*
 * Runs a closed-room fight. At start the doors are opened by deactivating them. An entry into
 * EnterTrigger reactivates them and spawns one KamikazeBuzzer at each enemy spawn point. Destroyed
 * enemies leave the list, and when it empties the doors reopen after 1.5 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio {
  public class RoguelikeChallenge : MonoBehaviour {
    List<Enemy> enemies = new List<Enemy>();
    public TriggerProxy EnterTrigger;
    public Transform[] Doors;
    public Transform[] EnemySpawnPoints;

    void Start() {
      EnterTrigger.OnEnter += OnEnter;
      StartCoroutine(OpenDoors(true, 0f));
    }

    void OnEnter(TriggerProxy trigger, GameObject obj) {
      Debug.Log("TriggerProxy.OnEnter: " + obj.name);
      EnterTrigger.enabled = false;
      StartCoroutine(OpenDoors(false, 0f));
      SpawnEnemies();
    }

    IEnumerator OpenDoors(bool open, float delay) {
      if (delay > 0f) {
        yield return new WaitForSeconds(delay);
      }
      foreach (var door in Doors) {
        // Doors act as barriers, so open means inactive.
        door.gameObject.SetActive(!open);
      }
    }

    void SpawnEnemies() {
      foreach(var spawn_point in EnemySpawnPoints) {
        var enemy = (Enemy) PoolManager.Pool("KamikazeBuzzer", spawn_point.position, spawn_point.rotation);
        enemy.Destroyed += EnemyDestroyed;
        enemies.Add(enemy);
      }
    }

    void EnemyDestroyed(Enemy enemy) {
      if (enemies.Contains(enemy)) {
        enemies.Remove(enemy);
      }

      if (enemies.Count == 0) {
        Complete();
      }
    }

    void Complete() {
      StartCoroutine(OpenDoors(true, 1.5f));
    }
  }

} // Oblerio
