/*
 * Base for survival spawners. On Start it records the player and the positions of this object's
 * children as spawn points. spawn_one pulls PrefabName from the pool at a random point and tracks
 * the enemy. When an enemy is destroyed, it drops a point pickup through the session and leaves
 * the list. Disabling releases all tracked enemies back to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Oblerio {
  public class Survive01EnemySpawner : MonoBehaviour {
    public string PrefabName;
    protected Transform player;
    protected List<Vector3> spawn_points;
    protected SurviveGameSession session;
    protected List<Enemy> spawned_enemies = new List<Enemy>();

    protected virtual void Start() {      
      session = FindObjectOfType<SurviveGameSession>();
      player = GameObject.FindGameObjectWithTag("Player").transform;
      spawn_points = new List<Vector3>();
      for (int i = 0; i < transform.childCount; i++) {
        spawn_points.Add(transform.GetChild(i).position);
      }
    }

    protected void spawn_one() {
      Vector3 point = Vector3.zero;
      float distance = 0f;
      do {
        point = spawn_points[Random.Range(0, spawn_points.Count)];
        distance = Vector3.Distance(player.position, point);
      } while (distance < 30f);
      var enemy = (Enemy) PoolManager.Pool(PrefabName, point, Quaternion.identity);
      enemy.Destroyed += OnDestroyed;
      spawned_enemies.Add(enemy);
    }

    protected virtual void OnDestroyed(Enemy enemy) {
      enemy.Destroyed -= OnDestroyed;
      session.DropPoint(enemy.transform.position + enemy.DropPos);
      if (spawned_enemies.Contains(enemy)) {
        spawned_enemies.Remove(enemy);
      }
    }

    void OnDisable() {
      foreach (var enemy in spawned_enemies) {
        enemy.Destroyed -= OnDestroyed;
        enemy.Release();
      }
    }
  } // Survive01EnemySpawner
} // Oblerio
