/*
 * Describes one wave of a survival session as lists of enemy, turret and missile entries built by
 * chained Add calls, plus the health and lives granted on completion. SpawnWave runs spawn_wave on
 * the session's coroutine runner. Enemies appear one per second at random enemy points, and
 * turrets then fill the session's turret points in order. Each destroyed enemy unhooks itself,
 * adds a kill to the score counter and, when the kill total reaches zero, tells the session the
 * wave is complete. Release returns still-live enemies to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Oblerio {
  public class EnemyWave {
    public int Level;
    public Survive02GameSession Session;
    public int Health;
    public int Lives;

    public List<EnemyDesc> EnemyTypes = new List<EnemyDesc>();
    public List<EnemyDesc> TurretTypes = new List<EnemyDesc>();
    public List<EnemyDesc> MissileTypes = new List<EnemyDesc>();
    public class EnemyDesc {
      public string Type;
      public int Count;
    }

    /// <summary>
    /// Sums the counts of every Add call, turrets only up to the four that spawn_wave places; when
    /// kills bring it to zero the wave is complete.
    /// </summary>
    int count_to_kill;
    WaitForSeconds wait;
    List<Enemy> spawned_enemies;

    public event System.Action<EnemyWave> Complete;

    public EnemyWave(Survive02GameSession session, int level = 1) {
      Session = session;
      Level = level;
      wait = new WaitForSeconds(1f);
      spawned_enemies = new List<Enemy>();
    }

    public EnemyWave AddEnemy(string type, int count) {
      count_to_kill += count;
      EnemyTypes.Add(new EnemyDesc { Type = type, Count = count });
      return this;
    }

    public EnemyWave AddTurret(string type, int count) {
      // Example: with two turrets already added, adding three counts only 2 (4 - 2, clamped to
      // 0..3), and once four are recorded later turrets add nothing.
      count_to_kill += Mathf.Clamp(4 - TurretTypes.Sum(t => t.Count), 0, count);
      TurretTypes.Add(new EnemyDesc { Type = type, Count = count });
      return this;
    }

    public EnemyWave AddMissile(string type, int count) {
      count_to_kill += count;
      MissileTypes.Add(new EnemyDesc { Type = type, Count = count });
      return this;
    }

    public EnemyWave AddHealth(int health) {
      Health += health;
      return this;
    }

    public EnemyWave AddLives(int lives) {
      Lives += lives;
      return this;
    }

    public virtual void SpawnWave(int level) {
      Session.StartCoroutine(spawn_wave(level));
    }

    protected virtual IEnumerator spawn_wave(int level) {
      foreach (var enemy_desc in EnemyTypes) {
        for (int i = 0; i < enemy_desc.Count; i++) {
          Transform point = GetEnemyPoint();
          var enemy = (Enemy) PoolManager.Pool(enemy_desc.Type, point.position, Quaternion.identity);
          enemy.Destroyed += Enemy_Destroyed;
          spawned_enemies.Add(enemy);
          var rb = enemy.GetComponent<Rigidbody>();
          if (rb != null) {
            // A one-time push along the spawn point's forward axis, while enemies without a
            // Rigidbody just appear at the point.
            rb.AddForce(point.forward * 500f);
          }
          yield return wait;
        }
      }

      int turret_point_index = 0;
      foreach(var enemy_desc in TurretTypes) {
        for (int i = 0; i < enemy_desc.Count; i++) {
          // Turret points are taken in order, so TurretSpawnPoints needs at least as many entries
          // as turrets requested, up to four.
          var point = Session.TurretSpawnPoints[turret_point_index];
          var enemy = (Enemy)PoolManager.Pool(enemy_desc.Type, point.position, Quaternion.identity);
          enemy.Destroyed += Enemy_Destroyed;
          spawned_enemies.Add(enemy);
          yield return wait;
          turret_point_index++;
          // Stops after four turrets in total; AddTurret counts no more than these.
          if (turret_point_index == 4) {
            break;
          }
        }
        if (turret_point_index == 4) {
          break;
        }
      }
    }
        
    protected void Enemy_Destroyed(Enemy enemy) {
      enemy.Destroyed -= Enemy_Destroyed;
      count_to_kill--;
      if (spawned_enemies.Contains(enemy)) {
        spawned_enemies.Remove(enemy);
      }
      Survive02ScoreCounter.NextKill();
      if (count_to_kill == 0) {
        Session.WaveComplete();
      }
    }

    protected Transform GetEnemyPoint() {
      int index = Random.Range(0, Session.EnemySpawnPoints.Length);
      return Session.EnemySpawnPoints[index];
    }

    protected Transform GetTurretPoint() {
      int index = Random.Range(0, Session.TurretSpawnPoints.Length);
      return Session.TurretSpawnPoints[index];
    }

    public void Release() {
      // Handlers are removed before Release, so anything raised during it reaches no kill
      // counting.
      foreach (var enemy in spawned_enemies) {
        enemy.Destroyed -= Enemy_Destroyed;
        enemy.Release();
      }
      spawned_enemies.Clear();
    }
  } // EnemyWave

} // Oblerio
