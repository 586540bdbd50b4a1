/*
 * Survival session that tracks lives and collected points. Each player death spends a life and
 * adds 5 to the health field and 10 ammo. The last life logs a game-over event and runs the
 * game-over sequence, while earlier deaths take the base path. Dropped point pickups are pooled
 * and tracked, and each pickup updates counters and listeners. Reaching PointCountTotal slows game
 * time and completes the session three real seconds later.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio {
  public class SurviveGameSession : GameSession {
    int health = 10;
    public int LivesCount = 1;
    float exit_timeout;
    public int PointCountTotal = 100;
    SurvivePointPickupCounterCanvas[] canvases;
    public string DropPrefabName;
    [HideInInspector] public int PointCountPickuped;
    List<BasePickup> droped_pickups;

    protected override void Awake() {
      base.Awake();
      droped_pickups = new List<BasePickup>();
      canvases = FindObjectsOfType<SurvivePointPickupCounterCanvas>();
    }

    protected override void OnPlayerDead(LocalPlayer player, int source_id) {
      LivesCount--;
      health += 5;
      AmmoCount += 10;
      if (LivesCount == 0) {
        AnalyticsApi.LogEvent(
          gameObject.name, 
          "game.over", 
          "points", PointCountPickuped.ToString(),
          "time", Timer.MissionTimeStr
        );
        GameOverSequence.Exec(player);
      } else {
        base.OnPlayerDead(player, source_id);
      }
    }

    public void DropPoint(Vector3 pos) {
      var drop_pickup = (BasePickup) PoolManager.Pool(DropPrefabName, pos, Quaternion.identity);
      drop_pickup.OnPickuped += HandleOnPickuped;
      droped_pickups.Add(drop_pickup);
    }

    private void HandleOnPickuped(BasePickup pickup) {
      pickup.OnPickuped -= HandleOnPickuped;
      PointCountPickuped++;      
      if (droped_pickups.Contains(pickup)) {
        droped_pickups.Remove(pickup);
      }
      if (OnPointPickuped != null) {
        OnPointPickuped();
      }
      foreach (var canvas in canvases) {
        canvas.UpdateCounter(PointCountPickuped, PointCountTotal);
      }
      // Only an exact match triggers, and since the count rises by one per pickup the total is
      // reached once.
      if (PointCountPickuped == PointCountTotal) {
        exit_timeout = 3f;
        GameTime.Scale = 0.1f;
      }
    }

    void Update() {
      if (exit_timeout > 0f) {
        // Counts real time, because game time was just slowed to a tenth.
        exit_timeout -= Time.unscaledDeltaTime;
        if (exit_timeout <= 0f) {
          GameTime.Scale = 1f;
          FindObjectOfType<GameSession>().Complete();
        }
      }
    }

    protected virtual void OnDisable() {
      // Handlers are removed first, so nothing raised during Release reaches the point count.
      foreach (var pickup in droped_pickups) {
        pickup.OnPickuped -= HandleOnPickuped;
        pickup.Release();
      }
      droped_pickups.Clear();
    }
    public event System.Action OnPointPickuped;
    
  } // SurviveGameSession
}
