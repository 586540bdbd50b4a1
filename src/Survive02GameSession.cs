/*
 * Drives the wave-based survival mode. Awake queues eleven fixed waves, then 99 rounds of the
 * three scaling wave kinds, each round shuffled. The first ammo pickup starts play. Each wave is
 * announced on the score counter and spawned a second later. On completion it grants its lives and
 * health before the next wave starts or, after the last, the session completes. Disabling releases
 * every wave's live enemies.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Oblerio {
  public class Survive02GameSession : SurviveGameSession {
    
    public AmmoPickupSpawnerOnEmpty AmmoSpawner;
    public Transform[] EnemySpawnPoints,
                       TurretSpawnPoints, 
                       MissileSpawnPoints;
    bool enemy_active;
    int wave_index;
    int level = 1;

    System.Collections.Generic.List<EnemyWave> waves = new System.Collections.Generic.List<EnemyWave>();

    protected override void Awake() {
      base.Awake();
      AmmoSpawner.OnPickuped += AmmoSpawner_OnPickuped;
      
      wave_cycle = new System.Action<int>[] { Wave1, Wave2, Wave3 };
      
      AddWave()
        .AddEnemy("KamikazeBuzzer", 1);
      AddWave()
        .AddEnemy("KamikazeBuzzer", 3);
      AddWave()
        .AddEnemy("enemy-03", 1);
      AddWave()
        .AddEnemy("enemy-05", 4);
      AddWave()
        .AddEnemy("enemy-05", 10);
      AddWave()
        .AddEnemy("enemy-02", 1);
      AddWave()
        .AddTurret("Enemy07", 2)
        .AddHealth(1)
        .AddLives(1);
      AddWave()
        .AddEnemy("KamikazeBuzzer", 3)
        .AddEnemy("enemy-03", 1);

      AddWave()
        .AddEnemy("enemy-02", 1)
        .AddTurret("Enemy07", 2);
      AddWave()
        .AddEnemy("enemy-05", 15);
      AddWave()
        .AddEnemy("KamikazeBuzzer", 6)
        .AddEnemy("enemy-03", 2)
        .AddHealth(3)
        .AddLives(1);

      // Round i multiplies counts by i. In round 2, Wave1 adds 6 KamikazeBuzzer and 2 enemy-03,
      // and Wave3 asks for 4 turrets, all of which count toward its kill total.
      for (int i = 1; i < 100; i++) {
        ShuffleCycle();
        foreach (var wave_action in wave_cycle) {
          wave_action(i);
        }
      }
    }

    System.Action<int>[] wave_cycle;

    void Wave1(int level) {
      AddWave()
        .AddEnemy("KamikazeBuzzer", 3 * level)
        .AddEnemy("enemy-03", 1 * level)
        .AddHealth(3);
    }

    void Wave2(int level) { 
      AddWave()
        .AddEnemy("enemy-02", 2 * level)
        .AddEnemy("enemy-05", 15 * level)
        .AddHealth(3);
    }

    void Wave3(int level) { 
      AddWave()
        .AddEnemy("enemy-03", 2 * level)
        .AddTurret("Enemy07", 2 * level)
        .AddHealth(3);
    }

    void ShuffleCycle() {
      for (int i = wave_cycle.Length - 1; i > 0; i--) {
        // Range excludes its upper bound, so i + 1 lets an element stay in place and every order is
        // equally likely.
        int new_index = Random.Range(0, i + 1);
        var temp = wave_cycle[i];
        wave_cycle[i] = wave_cycle[new_index];
        wave_cycle[new_index] = temp;
      }
    }

    void AmmoSpawner_OnPickuped(AmmoPickupSpawnerOnEmpty spawner) {
      // Unsubscribes so that only the first pickup starts the waves.
      AmmoSpawner.OnPickuped -= AmmoSpawner_OnPickuped;
      enemy_active = true;
      StartCoroutine(SpawnNextWave());
    }

    System.Collections.IEnumerator SpawnNextWave() {
      Survive02ScoreCounter.NextWave();
      Debug.Log("Level: " + level);
      yield return new WaitForSeconds(1f);
      waves[wave_index].SpawnWave(level);
    }

    public void WaveComplete() {
      var wave = waves[wave_index];
      LivesCount += wave.Lives;
      // Rewards are granted before wave_index moves on, so they come from the wave just cleared.
      player.Health.AddHealth(wave.Health);
      
      wave_index++;
      // After the final queued wave, Complete ends the session instead of spawning another wave.
      if (wave_index == waves.Count) {
        Complete();
      } else {
        StartCoroutine(SpawnNextWave());
      }
    }

    EnemyWave AddWave() {
      // Every wave is built with level 1, and scaling comes only from the counts given to the Add
      // calls.
      var wave = new EnemyWave(this, 1);
      waves.Add(wave);
      return wave;
    }


    

    protected override void OnDisable() {
      base.OnDisable();
      foreach (var wave in waves) {
        wave.Release();
      }
    }
  } // Survive02GameSession

} // Oblerio
