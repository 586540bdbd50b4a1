/*
 * Runs one enemy gallery round. Spawn starts a coroutine that hides the canvas, logs a start event
 * and pulls Count enemies of Type from the pool, cycling through SpawnPoints half a second apart.
 * Each destroyed enemy lowers enemy_to_kill. At zero, Complete logs the count, player deaths and
 * elapsed time, then a second later shows the canvas and sets IsEnabled again so another round can
 * start. Player deaths are counted through a handler hooked on each local player body spawn.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Oblerio {
  public class EnemyGallerySpawner : MonoBehaviour {
    public Color ActiveColor;
    public Color InactiveColor;
    public Transform[] SpawnPoints;
    List<Enemy> spawned_enemies = new List<Enemy>();
    Canvas canvas;
    /// <summary>
    /// Counts down from Count, and only reaching exactly zero ends the round.
    /// </summary>
    int enemy_to_kill;
    float start_time;
    int death_count;
    [HideInInspector] public bool IsEnabled = true;
    public string Type;
    public int Count;
    void Start() {
      canvas = GetComponent<Canvas>();
      PlayerBodySpawn.OnLocalPlayerSpawn(OnPlayerBodySpawn);
    }

    void OnPlayerBodySpawn(LocalPlayer player) {
      player.Health.OnPlayerDead += OnPlayerDead;
    }

    void OnPlayerDead(LocalPlayer player, int source_id) {
      death_count++;
    }

    public void Spawn() {
      // IsEnabled stays false for the whole round, so buttons and repeated calls cannot start a
      // second round on top of it.
      if (IsEnabled) {
        IsEnabled = false;
        StartCoroutine(spawn());
      }
    }

    IEnumerator spawn() {
      death_count = 0;
      start_time = Time.time;
      enemy_to_kill = Count;
      canvas.enabled = false;
      int spawn_point_index = 0;
      AnalyticsApi.LogEvent(gameObject.name, "enemy.gallery.start", 
        "type", Type, 
        "count", Count.ToString()
      );
      for (int i = 0; i < Count; i++) {
        Transform point = SpawnPoints[spawn_point_index];
        spawn_point_index++;
        if (spawn_point_index == SpawnPoints.Length) {
          spawn_point_index = 0;
        }

        Enemy enemy = (Enemy) PoolManager.Pool(Type, point.position, point.rotation);
        spawned_enemies.Add(enemy);
        enemy.Destroyed += Enemy_Destroyed;
        yield return new WaitForSeconds(0.5f);
      }      
    }

    void Enemy_Destroyed(Enemy enemy) {
      enemy_to_kill--;
      enemy.Destroyed -= Enemy_Destroyed;
      if (spawned_enemies.Contains(enemy)) {
        spawned_enemies.Remove(enemy);
      }
      // With a Count of zero no enemy spawns and this handler never runs, so the round does not
      // complete.
      if (enemy_to_kill == 0) {
        StartCoroutine(Complete());
      }
    }

    IEnumerator Complete() {
      AnalyticsApi.LogEvent(gameObject.name, "enemy.gallery.complete",
        "type", Type,
        "count", Count.ToString(),
        "death", death_count.ToString(),
        "time", (Time.time - start_time).ToString()
      );

      yield return new WaitForSeconds(1.0f);
      canvas.enabled = true;
      IsEnabled = true;
    }

    public event Action OnTypeChange;
    public event Action OnCountChange;
  } // EnemyGallerySpawner

} // Oblerio
