/*
 * Plays the single-player missions, their sections and level props end to end. Each test registers
 * pooled prefabs and sounds first, so spawners and drops can find them by name. It then passes a
 * setup callback to Mission (or Scene), which builds a small level out of empty objects, trigger
 * boxes and components. The player is driven only by being placed (Walk), aiming and clicking
 * (ShootAt) and taking damage (Hit), with time moved on by Wait and Host.Step. Assertions read
 * back positions, UI text and colours, the shared Log, the time scale and the active scene name.
 * Objects a test checks later are kept in locals that the callback assigns, because they exist
 * only once it has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblerio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The single-player missions, their sections and level props, each played in a
/// minimal scene through the player's own moves and shots.
/// </summary>
public class MissionTests : MissionWorld
{
	/// <summary>
	/// Shorthand for a Vector3, used for every position and size below.
	/// </summary>
	static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);

	/// <summary>A new object at the position (local, under parent if given) with the components.</summary>
	static GameObject New(string name, Vector3 position, GameObject parent = null, params Type[] with)
	{
		// The components in with are added by the constructor, so they already exist before the
		// object is parented or moved.
		var go = new GameObject(name, with);
		// worldPositionStays is false, so the position given is local to the parent. For example,
		// a child at (0,0,-1) under a core at (0,1,15) sits at (0,1,14) in the world.
		if (parent != null) go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = position;
		return go;
	}

	static T Add<T>(string name, Vector3 position, GameObject parent = null, params Type[] with) where T : Component
	{
		// The object gets its extra components first and T last, so T can reach those sibling
		// components as soon as it is added.
		return New(name, position, parent, with).AddComponent<T>();
	}

	/// <summary>
	/// A bare transform, used as a marker for spawn points, doors and other targets.
	/// </summary>
	static Transform Point(string name, Vector3 position, GameObject parent = null) => New(name, position, parent).transform;

	/// <summary>
	/// This overload returns only active objects, so hidden or pooled-away enemies and pickups drop
	/// out of every count the tests make.
	/// </summary>
	static T[] All<T>() where T : Component => Object.FindObjectsOfType<T>();

	static string ActiveScene => SceneManager.GetActiveScene().name;

	/// <summary>An enemy under a pool name: a turret (Enemy07) of one health that a shot at its collider kills.</summary>
	static Enemy07 EnemyPrefab(string name = "Turret")
	{
		// One prefab per pool name. The 2-unit box collider is what ShootAt's shots land on.
		var prefab = Pooled(name, typeof(BoxCollider), typeof(Enemy07), typeof(Enemy07HitHandler), typeof(EnemyHitMarker));
		prefab.GetComponent<BoxCollider>().size = V(2, 2, 2);
		var turret = prefab.GetComponent<Enemy07>();
		// One health, so a single ShootAt kills it.
		turret.BaseHealth = 1;
		turret.ShootInterval = 1000;
		turret.RotationPivot = prefab.transform;
		// Also registers the Enemy07Destroy pool entry, with its AutoReleasePoolItem Timeout set
		// to 1.
		Pooled("Enemy07Destroy", typeof(AutoReleasePoolItem)).GetComponent<AutoReleasePoolItem>().Timeout = 1;
		return turret;
	}

	static void PickupPrefab<T>(string name) where T : BasePickup
	{
		// The sphere is a trigger, so the player collects the pickup by walking into it rather
		// than bumping against it.
		Pooled(name, typeof(SphereCollider), typeof(T)).GetComponent<SphereCollider>().isTrigger = true;
	}

	/// <summary>A counter canvas with its text and image.</summary>
	static T Counter<T>(GameObject parent = null) where T : Component
	{
		// The canvas object is named after the counter type, and an optional parent places it
		// inside a room.
		var canvas = Add<Canvas>(typeof(T).Name, Vector3.zero, parent);
		Add<Text>("Text", Vector3.zero, canvas.gameObject);
		Add<Image>("Image", Vector3.zero, canvas.gameObject);
		// Text and Image are created as children before T is added, so they are there when T's
		// Awake runs.
		return canvas.gameObject.AddComponent<T>();
	}

	/// <summary>The player turns to the point and shoots, with the aim held there.</summary>
	void ShootAt(Vector3 point, int shots = 1)
	{
		// Direct input is turned off so that the rotation and aim set below are not replaced by
		// mouse movement between steps.
		Player.Camera.DisableInput();
		// Only the horizontal direction is kept, because scaling by (1,0,1) drops the height and
		// the player just turns. For example, a target at (-20,1,-20) seen from the origin gives
		// the direction (-20,0,-20), a yaw of 225 degrees.
		Player.Camera.Direction.rotation = Quaternion.LookRotation(Vector3.Scale(point - Player.transform.position, V(1, 0, 1)));
		for (int i = 0; i < shots; i++)
		{
			// Shots are a quarter second apart, and the aim point is set again before each one.
			Wait(0.25f);
			Player.Camera.Aim.position = point;
			// The button is held for exactly one step and then released, so each pass of the loop
			// is one separate click.
			Host.SetMouseButton(0, true);
			Host.Step();
			Host.SetMouseButton(0, false);
		}
	}

	/// <summary>
	/// Positions are sorted by x, so arrays compare in a fixed order: (-6,1,15) always comes before
	/// (6,1,15).
	/// </summary>
	Vector3[] Enemies() => All<Enemy>().Select(e => e.transform.position).OrderBy(p => p.x).ToArray();

	void KillEnemies()
	{
		// Positions are taken once before the first shot, so enemies that spawn while the loop
		// runs are not shot.
		foreach (var enemy in Enemies()) ShootAt(enemy);
	}

	void Walk(Vector3 point)
	{
		// The height is forced to 0 whatever point is given, so walking to a box at (-4,1,10) puts
		// the player at (-4,0,10). Two steps then run so that triggers and pickups react before
		// the caller asserts.
		Player.transform.position = V(point.x, 0, point.z);
		Host.Step(2);
	}

	/// <summary>
	/// Passes when the player stands within 0.01 of the position.
	/// </summary>
	void AssertAt(Vector3 position) => Assert.InRange((Player.transform.position - position).magnitude, 0, 0.01f);

	/// <summary>
	/// The default of 999 damage costs a life in one call in every test here. The hit positions and
	/// directions are all zero.
	/// </summary>
	void Hit(int amount = 999) => Player.Health.ApplyHit(0, HitSourceType.EnemyShoot, Vector3.zero, Vector3.zero, Vector3.zero, amount);

	/// <summary>
	/// A line counts whether it was logged as written or with the "[AnalyticsApi] " prefix, so
	/// analytics events match in either form.
	/// </summary>
	bool Logged(string line) => Log.Contains(line) || Log.Contains("[AnalyticsApi] " + line);

	static Rigidbody Platform()
	{
		// A 4 by 1 by 4 box at (20,0,0).
		var body = Box("Platform", V(20, 0, 0), V(4, 1, 4)).gameObject.AddComponent<Rigidbody>();
		// Kinematic, so physics never moves it and only script can. The sink and rise checks
		// depend on this.
		body.isKinematic = true;
		return body;
	}

	static T Spawner<T>(GameObject parent, params Vector3[] points) where T : Survive01EnemySpawner
	{
		var spawner = Add<T>(typeof(T).Name, Vector3.zero, parent);
		spawner.PrefabName = "Turret";
		// Each point becomes a child of the spawner, in the order given.
		foreach (var point in points) Point("Point", point, spawner.gameObject);
		return spawner;
	}

	[Fact]
	public void Survive01StartsOnTheFirstAmmoAndKillsDropThePointsThatComplete()
	{
		// Registered before Mission, so the session's spawners and point drops find these pool
		// names.
		EnemyPrefab();
		PickupPrefab<PointPickup>("Point");
		PickupPrefab<AmmoPickup>("AmmoPickup");
		Survive01BaseEnemySpawner spawner = null;
		SurvivePointPickupCounterCanvas counter = null;
		GameObject spawners = null;
		Mission<Survive01GameSession>(s =>
		{
			s.SpawnPlatform = Platform();
			s.DropPrefabName = "Point";
			// Two points complete the mission, and the counter shows them as "n/2".
			s.PointCountTotal = 2;
			counter = Counter<SurvivePointPickupCounterCanvas>();
			counter.PickColor = Color.red;
			counter.CompleteColor = Color.black;
			spawners = new GameObject("Spawners");
			// The base spawner gets two points. The assertions show its first enemy at (0,1,40)
			// and its refill at (0,1,10).
			spawner = Spawner<Survive01BaseEnemySpawner>(spawners, V(0, 1, 10), V(0, 1, 40));
			// The special spawner has a single point at (-20,1,-20). With SpawnAtPoints {1} it
			// spawns there once the first point has been collected.
			Spawner<Survive01SpecialEnemySpawner>(spawners, V(-20, 1, -20)).SpawnAtPoints = new[] { 1 };
			// The spawners start inactive, so no enemy appears until SurviveMissionStart switches
			// them on.
			spawners.SetActive(false);
			var ammo = Add<AmmoPickupSpawner>("Start", V(0, 1, 5));
			ammo.AmmoCount = 20;
			ammo.Interval = 100;
			ammo.gameObject.AddComponent<SurviveMissionStart>().ActivateGameObjects = new[] { spawners };
		});
		// Two seconds in, with the player not yet on the ammo, nothing has spawned.
		Wait(2);
		Assert.Empty(All<Enemy>());

		// Stepping on the ammo at (0,1,5) gives 20 rounds, activates the spawners and removes the
		// start object.
		Walk(V(0, 0, 5));
		Assert.Equal(20, Player.Shoot.AmmoCount);
		Assert.True(spawners.activeSelf && Object.FindObjectOfType<SurviveMissionStart>() == null);
		Wait(1.1f);
		Assert.Equal(new[] { V(0, 1, 40) }, Enemies());
		KillEnemies();
		spawner.gameObject.SetActive(false); // hidden and shown while its refill waits, it still refills
		spawner.gameObject.SetActive(true);
		// Walking onto the dead enemy's spot collects its drop, which gives 1/2 in the pick colour
		// and brings in the special enemy.
		Walk(V(0, 0, 40));
		Assert.Equal(("1/2", Color.red), (counter.text.text, counter.image.color));
		Assert.Equal(new[] { V(-20, 1, -20) }, Enemies());
		// A second later the base spawner refills at its other point while the special enemy is
		// still alive, so two enemies stand at once.
		Wait(1);
		Assert.Equal(new[] { V(-20, 1, -20), V(0, 1, 10) }, Enemies());
		Assert.Equal(1.5f, spawner.ActiveCountLimit);

		// Killing the special enemy and collecting its drop gives 2/2. The counter turns black and
		// time slows to 0.1.
		ShootAt(V(-20, 1, -20));
		Walk(V(-20, 0, -20));
		Assert.Equal(("2/2", Color.black, 0.1f), (counter.text.text, counter.image.color, Time.timeScale));
		// The mission complete scene loads between 2.9 and 3.1 seconds after the last pickup, with
		// the time scale back at 1.
		Wait(2.9f);
		Assert.Equal("Test", ActiveScene);
		Wait(0.2f);
		Assert.Equal(("MissionComplete", 1f), (ActiveScene, Time.timeScale));
		Assert.True(Logged("level.complete"));
	}

	[Fact]
	public void Survive01PlatformSinksRisesForARespawnAndTheLastLifeEndsTheGame()
	{
		Rigidbody platform = null;
		Mission<Survive01GameSession>(s =>
		{
			s.gameObject.AddComponent<Survive01RespawnSequence>();
			platform = s.SpawnPlatform = Platform();
			s.LivesCount = 2;
			s.AmmoCount = 5;
		});
		// The platform holds at 0 through 3.9 seconds and has sunk to -1.6 by 7.1.
		Wait(3.9f);
		Assert.Equal(0, platform.transform.position.y);
		Wait(3.2f);
		Assert.Equal(-1.6f, platform.transform.position.y, 2);

		// After a death the platform is back at 0 within 1.1 seconds. By 3.6 seconds the body
		// collider is on again and ammo reads 15.
		Hit();
		Wait(1.1f);
		Assert.Equal(0, platform.transform.position.y, 2);
		Wait(2.5f);
		Assert.True(Player.BodyCollider.enabled);
		Assert.Equal(15, Player.Shoot.AmmoCount);
		Wait(7.2f);
		Assert.Equal(-1.6f, platform.transform.position.y, 2);

		// With LivesCount 2, the second death is the last one. game.over is logged at once, and
		// GameOver loads a little over three seconds later.
		Hit();
		Assert.True(Logged("game.over"));
		Wait(3.1f);
		Assert.Equal("GameOver", ActiveScene);
	}

	/// <summary>
	/// Builds a Survive02 session: an ammo spawner that spawns on load, one enemy point, four
	/// turret points, the score text and the results canvas. The text and canvas go back to the
	/// caller through the out parameters.
	/// </summary>
	Survive02GameSession Survive02(out Text score, out Survive02CompleteCanvas results)
	{
		// The callback assigns these locals rather than the out parameters, because C# does not
		// let a lambda capture out parameters. They are copied out once Mission returns.
		Text counter = null;
		Survive02CompleteCanvas canvas = null;
		var session = Mission<Survive02GameSession>(s =>
		{
			s.gameObject.AddComponent<Survive02CompleteSequence>();
			s.gameObject.AddComponent<Survive02GameOverSequence>();
			s.AmmoSpawner = Add<AmmoPickupSpawnerOnEmpty>("Ammo", V(0, 1, 5));
			s.AmmoSpawner.SpawnOnLoad = true;
			s.EnemySpawnPoints = new[] { Point("Enemies", V(10, 1, 20)) };
			// Four turret points at x = -10, -5, 0 and 5, all at z 30.
			s.TurretSpawnPoints = Enumerable.Range(0, 4).Select(i => Point("Turrets", V(i * 5 - 10, 1, 30))).ToArray();
			counter = Add<Text>("Score", Vector3.zero, null, typeof(Canvas), typeof(ParticleSystem));
			// The score text shares its object with a Canvas and a ParticleSystem. The counter
			// plays that particle system as its WaveChangeFX.
			counter.gameObject.AddComponent<Survive02ScoreCounter>().WaveChangeFX = counter.GetComponent<ParticleSystem>();
			canvas = Add<Survive02CompleteCanvas>("Results", Vector3.zero, null, typeof(Canvas));
			canvas.Canvas = canvas.GetComponent<Canvas>();
			canvas.CompleteText = Add<Text>("Complete", Vector3.zero, canvas.gameObject);
			canvas.GameOverText = Add<Text>("GameOver", Vector3.zero, canvas.gameObject);
			canvas.ResultText = Add<Text>("Result", Vector3.zero, canvas.gameObject);
			canvas.ProgressImage = Add<Image>("Progress", Vector3.zero, canvas.gameObject);
		});
		score = counter;
		results = canvas;
		return session;
	}

	void HoldClick(Survive02CompleteCanvas results)
	{
		// A hold of 0.5 seconds fills the progress image about halfway, so about one second fills
		// it. Releasing after 1.1 seconds leaves the time scale at 1.
		Host.SetMouseButton(0, true);
		Wait(0.5f);
		Assert.InRange(results.ProgressImage.fillAmount, 0.4f, 0.6f);
		Wait(0.6f);
		Host.SetMouseButton(0, false);
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void Survive02WavesStartOnTheFirstAmmoAndTheLastClearedWaveShowsTheResults()
	{
		EnemyPrefab("KamikazeBuzzer");
		EnemyPrefab("Enemy07");
		PickupPrefab<AmmoPickup>("AmmoPickup");
		var session = Survive02(out var score, out var results);
		// The session's wave list is read by field name, so the test can cut it down to two waves.
		var waves = Get<List<EnemyWave>>(session, "waves");
		// This needs at least six waves. For example, with eight waves (indices 0 to 7), this
		// leaves 0, 6 and 7, and the next line keeps the first two, which are the original first
		// and seventh waves.
		waves.RemoveRange(1, 5);
		waves.RemoveRange(2, waves.Count - 2);
		waves[1].AddTurret("Enemy07", 4); // six asked for, four placed: the wave ends when those four are killed
		Assert.False(results.Canvas.enabled);
		Wait(1.1f);
		// After 1.1 seconds, stepping on the ammo gives 30 rounds and starts wave 1.
		Walk(V(0, 0, 5));
		Assert.Equal(30, Player.Shoot.AmmoCount);
		Assert.Equal("Wave: 01\nScore: 00", score.text);
		Wait(1.1f);
		Assert.Equal(new[] { V(10, 1, 20) }, Enemies());

		// Taking 4 damage and then clearing wave 1 leaves 6 health. Clearing wave 2 raises it to
		// 7.
		Hit(4);
		KillEnemies();
		// One kill scores 1. The four turrets of wave 2 bring the score to 5, as the results text
		// shows.
		Assert.Equal("Wave: 02\nScore: 01", score.text);
		Assert.Equal(6, Player.Health.HealthAmount);
		Wait(2.1f);
		Wait(2);
		// About 4.1 seconds after wave 1 ends, one turret stands at each of the four turret
		// points.
		Assert.Equal(new[] { V(-10, 1, 30), V(-5, 1, 30), V(0, 1, 30), V(5, 1, 30) }, Enemies());
		KillEnemies();
		Assert.Equal(7, Player.Health.HealthAmount);
		Assert.Equal(2, session.LivesCount);
		// Clearing the last wave keeps both lives, slows time to 0.1 and then stops it at 0 once
		// the results show.
		Assert.Equal(0.1f, Time.timeScale);
		Wait(5.1f);
		Assert.Equal(0, Time.timeScale);
		Assert.True(results.Canvas.enabled && results.CompleteText.enabled && !results.GameOverText.enabled);
		Assert.Equal("Waves - 02\nScore - 05\nTime - " + session.Timer.MissionTimeStr, results.ResultText.text);
		// The results canvas is parented to the camera's direction transform.
		Assert.Same(Player.Camera.Direction, results.transform.parent);
		HoldClick(results);
		Assert.Equal("MissionComplete", ActiveScene);
	}

	[Fact]
	public void Survive02LosingTheLastLifeShowsTheResultsAndGoesOnToGameOver()
	{
		PickupPrefab<AmmoPickup>("AmmoPickup");
		Survive02(out var score, out var results);
		// No ammo is collected, so one hit ends the last life. The results then show GameOver with
		// zero waves, zero score and 0:00, and the score canvas is hidden.
		Hit();
		Wait(5.1f);
		Assert.True(results.GameOverText.enabled && !results.CompleteText.enabled);
		Assert.Equal("Waves - 00\nScore - 00\nTime - 0:00", results.ResultText.text);
		Assert.False(score.GetComponent<Canvas>().enabled);
		HoldClick(results);
		Assert.Equal("GameOver", ActiveScene);
	}

	/// <summary>A reactor room inside its section: a core of two health behind its shield, and two enemy spawners.</summary>
	static T Room<T>(DominateGameSession session) where T : DominateRoom
	{
		session.AmmoCount = 50;
		// The section trigger spans x -15 to 15, y 0 to 10 and z 0 to 20. That encloses the core
		// at (0,1,15) and both spawners.
		var section = Box("Section", V(0, 5, 10), V(30, 10, 20), trigger: true).gameObject.AddComponent<Section>();
		var room = Add<T>("Room", Vector3.zero);
		session.Rooms = new DominateRoom[] { room };
		// A core health of 2 means two shots capture the room once its shield is down.
		room.CoreSettings.Health = 2;
		room.CoreSettings.ShieldRestoreTimeout = 10;
		room.CoreSettings.IncreasePlayerMaxHealth = 5;
		room.CoreSettings.AddPlayerHealth = 3;
		var core = Add<DominateCore>("Core", V(0, 1, 15), room.gameObject, typeof(BoxCollider), typeof(EnemyHitMarker));
		// The shield sits at world (0,1,14), a 3 by 3 by 0.2 box between the player and the core.
		core.CoreEnergyShield = Add<BoxCollider>("Shield", V(0, 0, -1), core.gameObject).gameObject;
		core.CoreEnergyShield.GetComponent<BoxCollider>().size = V(3, 3, 0.2f);
		// Only the core is listed as a member of the section.
		section.Members = new SectionMember[] { core };
		// Two spawners, at x -6 and 6, both using the Turret pool name.
		foreach (var x in new[] { -6, 6 }) Add<DominateEnemySpawner>("Spawner", V(x, 1, 15), room.gameObject).EnemyPrefabName = "Turret";
		return room;
	}

	static void DominatePrefabs()
	{
		EnemyPrefab();
		PickupPrefab<AmmoPickup>("AmmoPickup");
		Pooled("CoreExplode");
		var ray = Pooled("EnemySpawnRay", typeof(LineRenderer), typeof(EnemySpawnRay)).GetComponent<EnemySpawnRay>();
		ray.Line = ray.GetComponent<LineRenderer>();
		// A material is given to each spawn ray's line renderer.
		ray.Line.sharedMaterial = new Material();
	}

	[Fact]
	public void DominateCapturingADoorRoomMakesItTheBaseUntilItsLivesRunOut()
	{
		DominatePrefabs();
		DominateDoorRoom room = null;
		Mission<DominateGameSession>(s =>
		{
			s.gameObject.AddComponent<DominateSpawnManager>();
			s.gameObject.AddComponent<DominateRespawnSequence>();
			room = Room<DominateDoorRoom>(s);
			room.BaseLives = 2;
			room.DoorBlock = Add<BoxCollider>("Door", V(0, 1, 20), room.gameObject).gameObject;
			var spawn_base = Add<SpawnBase>("Base", Vector3.zero, room.gameObject);
			spawn_base.LivesText = Add<Text>("Lives", Vector3.zero, spawn_base.gameObject);
			spawn_base.SpawnPoint = Point("BasePoint", V(4, 0, 8), spawn_base.gameObject);
			Add<DominateAmmoSpawner>("Ammo", V(-4, 1, 8), room.gameObject);
		});
		var core = room.Core;
		// The log reports two enemy spawners for the room.
		Assert.Contains("[EnemySpawners] Room: 2", Log);
		Wait(0.2f);
		Assert.Equal(new[] { V(-6, 1, 15), V(6, 1, 15) }, Enemies());
		// With the shield up, a shot at the core leaves its health at 2.
		ShootAt(core.transform.position);
		Assert.Equal(2, core.Health);

		KillEnemies();
		Assert.Empty(All<Enemy>());
		Wait(1.1f);
		// 1.1 seconds after the first enemies die, the shield is down, and two new enemies stand
		// with a spawn ray each.
		Assert.Equal((false, 2, 2), (core.CoreEnergyShield.activeSelf, Enemies().Length, All<EnemySpawnRay>().Length));
		// Two shots at the unshielded core capture the room. The core is hidden, the door opens,
		// and one CoreExplode is taken from the pool.
		ShootAt(core.transform.position, 2);
		Assert.True(room.IsCaptured && !core.gameObject.activeSelf && !room.DoorBlock.activeSelf);
		Assert.Single(All<PoolItem>(), i => i.name == "CoreExplode");
		// Three steps later time is still slowed, health is 13 and the base shows "02" lives. An
		// ammo pickup sits at the room's ammo spawner.
		Host.Step(3);
		Assert.InRange(Time.timeScale, 0.1f, 0.9f);
		Assert.Equal((13, "02"), (Player.Health.HealthAmount, room.SpawnBase.LivesText.text));
		Assert.Equal(V(-4, 1, 8), All<AmmoPickup>().Single().transform.position);

		Wait(3);
		// The first death uses up a base life. The text becomes "01", the room is renamed "Room
		// (1)", and the player comes back at the base point with 15 health.
		Hit();
		Assert.Equal(("01", "Room (1)"), (room.SpawnBase.LivesText.text, room.name));
		Wait(3.6f);
		AssertAt(V(4, 0, 8));
		Assert.Equal(15, Player.Health.HealthAmount);

		// The next death, with the base lives gone, undoes the capture. The core is back at 2
		// health, the door closes, the base is hidden and the ammo is removed, before GameOver
		// loads.
		Hit();
		Assert.Equal((false, 2f, true, false), (room.IsCaptured, core.Health, room.DoorBlock.activeSelf, room.SpawnBase.gameObject.activeSelf));
		Assert.Empty(All<AmmoPickup>());
		Wait(3.1f);
		Assert.Equal("GameOver", ActiveScene);
	}

	[Fact]
	public void DominateTheFinalRoomKillsItsEnemiesAndCompletes()
	{
		DominatePrefabs();
		DominateFinalRoom room = null;
		Mission<Dominate01GameSession>(s => room = Room<DominateFinalRoom>(s));
		Wait(0.2f);
		KillEnemies();
		Wait(1.1f);
		// After the capture, the two living enemies stay for two seconds and are then removed. The
		// mission completes between 2 and 3.1 seconds after the capture.
		ShootAt(room.Core.transform.position, 2);
		Assert.True(room.IsCaptured);
		Assert.Equal(2, Enemies().Length);
		Wait(2);
		Assert.Empty(All<Enemy>());
		Assert.Equal("Test", ActiveScene);
		Wait(1.1f);
		Assert.Equal("MissionComplete", ActiveScene);
	}

	[Fact]
	public void DominateDyingWithNoCapturedRoomIsGameOver()
	{
		// Only the spawn manager is added and no room is captured, so one death leads to GameOver.
		Mission<DominateGameSession>(s => s.gameObject.AddComponent<DominateSpawnManager>());
		Hit();
		Wait(3.1f);
		Assert.Equal("GameOver", ActiveScene);
	}

	[Fact]
	public void ACollectRoomWhenFullOpensItsDoorPlaysItsSoundAndLogs()
	{
		// Registers the sound so that RoomCompleteSound can find "RoomDone".
		Sound("RoomDone");
		CollectRoom room = null;
		Transform door = null, slow_door = null;
		Mission<CollectGameSession>(s =>
		{
			room = Add<CollectRoom>("Room", Vector3.zero);
			// Two point pickups inside the room, at x -4 and 4. The room counts them, hence "0/2".
			foreach (var x in new[] { -4, 4 }) Add<SphereCollider>("Point", V(x, 1, 6), room.gameObject, typeof(PointPickup)).isTrigger = true;
			var counter = Counter<PointCounterCanvas>(room.gameObject);
			counter.InitColor = Color.white;
			counter.PickColor = Color.red;
			counter.CompleteColor = Color.black;
			var controller = Add<DoorController>("DoorTrigger", V(0, 1, 20), room.gameObject, typeof(BoxCollider));
			controller.GetComponent<BoxCollider>().isTrigger = true;
			door = controller.DoorObject = Point("Door", V(0, 1, 22), room.gameObject);
			var slow = controller.gameObject.AddComponent<DoorController>(); // still opening when the player walks in
			slow.OpenSpeed = 0.8f;
			slow_door = slow.DoorObject = Point("SlowDoor", V(4, 1, 22), room.gameObject);
			Add<RoomCompleteSound>("Sound", Vector3.zero, room.gameObject).SoundName = "RoomDone";
		});
		var text = room.GetComponentInChildren<Text>();
		var image = room.GetComponentInChildren<Image>();
		Assert.Equal("0/2", text.text);
		// The first pickup shows 1/2 in red and returns to the white init colour within 0.2
		// seconds. Nothing is logged yet.
		Walk(V(-4, 0, 6));
		Assert.Equal(("1/2", Color.red), (text.text, image.color));
		Wait(0.2f);
		Assert.Equal(Color.white, image.color);
		Assert.False(Logged("level.room.complete"));
		// The second pickup completes the room. It logs, plays RoomDone and turns the image black.
		Walk(V(4, 0, 6));
		Assert.Equal("2/2", text.text);
		Assert.True(Logged("level.room.complete"));
		Assert.Contains(All<AudioSource>(), a => a.clip?.name == "RoomDone" && a.isPlaying);
		Wait(0.2f);
		Assert.Equal(Color.black, image.color);
		// Four seconds later the door has risen to about y 5. After the player walks to the
		// trigger at z 20, both doors are back near y 1 within 4.5 seconds, the slower one
		// included.
		Wait(4);
		Assert.InRange(door.position.y, 5, 5.1f);
		Walk(V(0, 0, 20));
		Wait(4.5f);
		Assert.InRange(door.position.y, 0.9f, 1);
		Assert.InRange(slow_door.position.y, 0.9f, 1);
	}

	[Fact]
	public void CollectRoom2CountsTheBoxesShotOpenOnceAndTheTriggerRestoresThem()
	{
		PickupPrefab<PointPickup>("Point");
		CollectRoom2 room = null;
		PointBox[] boxes = null;
		Mission<CollectGameSession>(s =>
		{
			s.AmmoCount = 20;
			room = Add<CollectRoom2>("Room", Vector3.zero);
			// Three boxes at x -4, 0 and 4. Only the first two get a pickup name to drop.
			boxes = new[] { -4, 0, 4 }.Select(x => Add<PointBox>("Box", V(x, 1, 10), room.gameObject, typeof(BoxCollider))).ToArray();
			boxes[0].PointPickupPrefabName = boxes[1].PointPickupPrefabName = "Point";
			Box("Restore", V(0, 1, -10), V(2, 2, 2), trigger: true).gameObject.AddComponent<RestoreBoxesTrigger>().Boxes = boxes;
		});
		// The total counts only the two boxes that drop a point.
		Assert.Equal(2, room.PointCountTotal);
		// Box 2 has no pickup name, so shooting it hides the box and drops nothing.
		ShootAt(boxes[2].transform.position);
		Assert.False(boxes[2].gameObject.activeSelf);
		Assert.Empty(All<PointPickup>());

		ShootAt(boxes[0].transform.position);
		Assert.False(boxes[0].gameObject.activeSelf);
		// Walking onto box 0's position collects the point it dropped there.
		Walk(boxes[0].transform.position);
		Assert.Equal(1, room.PointCountCollected);
		ShootAt(boxes[1].transform.position);
		var point = All<PointPickup>().Single();
		// The dropped pickup appears exactly at its box's position.
		Assert.Equal(boxes[1].transform.position, point.transform.position);

		// The restore trigger at z -10 re-enables every box and hides the point that was never
		// collected.
		Walk(V(0, 0, -10));
		Assert.True(boxes.All(b => b.gameObject.activeSelf));
		Assert.False(point.gameObject.activeSelf);
		ShootAt(boxes[0].transform.position);
		Walk(boxes[0].transform.position);
		// Opening box 0 again and taking its point leaves the count at 1, because each box counts
		// once. Box 1 then makes 2 and completes the room.
		Assert.Equal(1, room.PointCountCollected);
		ShootAt(boxes[1].transform.position);
		Walk(boxes[1].transform.position);
		Assert.Equal(2, room.PointCountCollected);
		Assert.True(Logged("level.room.complete"));
	}

	[Fact]
	public void BreakThroughKillsDropPointsAndCollectingThemAllCompletesTheRoom()
	{
		// DropPos offsets the drop from the enemy, so a kill at (-6,1,15) drops its point at
		// (-6,1,12).
		EnemyPrefab().DropPos = V(0, 0, -3);
		PickupPrefab<PointPickup>("Point");
		BreakThroughRoom room = null;
		Mission<BreakThroughGameSession>(s =>
		{
			s.PointPickupPrefabName = "Point";
			s.AmmoCount = 20;
			room = Add<BreakThroughRoom>("Room", Vector3.zero);
			room.RoomSection = Box("Section", V(0, 5, 10), V(30, 10, 20), trigger: true).gameObject.AddComponent<Section>();
			room.Enemies = new[] { -6, 6 }.Select(x => Add<BreakThroughEnemySpawner>("Spawner", V(x, 1, 15), room.gameObject)).ToArray();
			foreach (var spawner in room.Enemies) spawner.EnemyPrefabName = "Turret";
			room.RoomSection.Members = room.Enemies;
		});
		Wait(0.2f);
		Assert.Equal(new[] { V(-6, 1, 15), V(6, 1, 15) }, Enemies());
		ShootAt(V(-6, 1, 15));
		Assert.Equal(V(-6, 1, 12), All<PointPickup>().Single().transform.position);
		Walk(V(-6, 0, 12));
		Assert.Equal(1, room.PointCountCollected);

		// Walking to z -30 leaves the section (z 0 to 20), and the living enemy is removed.
		Walk(V(0, 0, -30));
		Assert.Empty(All<Enemy>());
		// Back inside, only the second spawner produces an enemy. The first one, whose enemy died,
		// stays inactive.
		Walk(V(0, 0, 5));
		Assert.Equal(new[] { V(6, 1, 15) }, Enemies());
		Assert.False(room.Enemies[0].gameObject.activeSelf);
		KillEnemies();
		Walk(V(6, 0, 12));
		Assert.Equal(2, room.PointCountCollected);
		Assert.True(Logged("level.room.complete"));
	}

	[Fact]
	public void DestroyLogsEachExplodedTargetAndTheLastWins()
	{
		// Each target that explodes leaves one Boom(Clone) at its position.
		var boom = Host.Prefab("Boom");
		Explosive[] targets = null;
		Mission<DestroyGameSession>(s =>
		{
			s.AmmoCount = 20;
			targets = new[] { -6, 0, 6 }.Select(x => Add<Explosive>("Target", V(x, 1, 10), null, typeof(BoxCollider), typeof(DestroyTarget))).ToArray();
			foreach (var target in targets) Set(target, "ExplosionPrefab", boom);
			// Only the first target has its health set, to 1.
			Set(targets[0], "Health", 1);
		});
		ShootAt(targets[0].transform.position);
		// The last log line counts destroyed targets out of three.
		Assert.Equal("1/3", Log.Last());
		targets[2].gameObject.SetActive(false); // hidden, as its section does when the player walks away
		targets[2].gameObject.SetActive(true);
		// Re-enabling an unharmed target adds no log line.
		Assert.Equal("1/3", Log.Last());
		// A destroyed Unity object compares equal to null.
		Assert.True(targets[0] == null);
		Assert.Equal(V(-6, 1, 10), All<Transform>().Single(t => t.name == "Boom(Clone)").position);
		// Target 1 survives four shots and is destroyed by the fifth. Target 2 is destroyed by
		// five shots, and the last target logs WIN!!!.
		ShootAt(targets[1].transform.position, 4);
		Assert.False(targets[1] == null);
		ShootAt(targets[1].transform.position);
		Assert.Equal("2/3", Log.Last());
		ShootAt(targets[2].transform.position, 5);
		Assert.Equal("WIN!!!", Log.Last());
		Assert.Equal(3, All<Transform>().Count(t => t.name == "Boom(Clone)"));
	}

	[Fact]
	public void SP01RespawnsForeverAndItsExitCompletes()
	{
		Sound("Exit");
		MissionExit exit = null;
		Mission<SP01GameSession>(s =>
		{
			exit = Box("Exit", V(0, 1, 20), V(4, 2, 2), trigger: true).gameObject.AddComponent<MissionExit>();
			exit.SoundName = "Exit";
			exit.Image = Add<Image>("ExitImage", Vector3.zero);
			exit.Color1 = Color.red;
			exit.Color2 = Color.black;
			s.gameObject.AddComponent<CompleteSequence>().CompleteScene = "Debrief"; // not the default
		});
		Assert.Equal(Color.red, exit.Image.color);
		// Each of three deaths ends in a respawn within 3.6 seconds, so there is no lives limit
		// here.
		for (int i = 0; i < 3; i++)
		{
			Hit();
			Wait(3.6f);
			Assert.True(Player.BodyCollider.enabled);
		}
		// Entering the exit trigger switches the image to Color2, plays the Exit sound, loads
		// Debrief and logs level.complete.
		Walk(V(0, 0, 20));
		Assert.Equal(Color.black, exit.Image.color);
		Assert.True(Get<Dictionary<string, AudioSource>>(SoundManager.Instance, "sources")["Exit"].isPlaying);
		Assert.Equal("Debrief", ActiveScene);
		Assert.True(Logged("level.complete"));
		// Three waits of 3.6 seconds make 10.8, plus the few steps Walk takes, hence 10.8 to 11.
		Assert.InRange(MissionTimer.GetLevelTime("Test"), 10.8f, 11);
	}

	[Fact]
	public void EnemyGalleryButtonsChooseTheRoundAndTheCanvasComesBackWhenItIsCleared()
	{
		EnemyPrefab("TurretA");
		EnemyPrefab("TurretB");
		EnemyGallerySpawner gallery = null;
		EnemyGalleryButton[] buttons = null;
		Mission<EnemyGalleryGameSession>(s =>
		{
			s.AmmoCount = 20;
			// The player first spawns at P0 and respawns at P1.
			s.gameObject.AddComponent<EnemyGalleryPlayerSpawnManager>().Points = new[] { Point("P0", V(0, 0, -2)), Point("P1", V(3, 0, -2)) };
			gallery = Add<EnemyGallerySpawner>("Gallery", Vector3.zero, null, typeof(Canvas));
			gallery.ActiveColor = Color.red;
			gallery.InactiveColor = Color.black;
			gallery.SpawnPoints = new[] { Point("S0", V(-5, 1, 25)), Point("S1", V(5, 1, 25)) };
			T Button<T>(float x) where T : EnemyGalleryButton
			{
				// Each button sits at y 3 and z 15, 4 apart in x, with a 2 by 1 by 0.5 box to be
				// shot.
				var button = Add<T>(typeof(T).Name, V(x, 3, 15), gallery.gameObject, typeof(Image), typeof(BoxCollider));
				button.GetComponent<BoxCollider>().size = V(2, 1, 0.5f);
				return button;
			}
			var a = Button<EnemyGalleryTypeButton>(-8);
			var b = Button<EnemyGalleryTypeButton>(-4);
			var one = Button<EnemyGalleryCountButton>(0);
			var two = Button<EnemyGalleryCountButton>(4);
			(a.EnemyType, b.EnemyType, one.Count, two.Count) = ("TurretA", "TurretB", 1, 2);
			// Type A and count one start selected.
			a.IsDefault = one.IsDefault = true;
			buttons = new EnemyGalleryButton[] { a, b, one, two, Button<EnemyGalleryStartButton>(8) };
		});
		// Background colours in button order: a, b, one, two, start.
		Color[] Colors() => buttons.Select(b => b.Background.color).ToArray();
		AssertAt(V(0, 0, -2));
		// Selected buttons are red, the others black, and the start button white.
		Assert.Equal(new[] { Color.red, Color.black, Color.red, Color.black, Color.white }, Colors());
		ShootAt(buttons[1].transform.position);
		ShootAt(buttons[3].transform.position);
		Assert.Equal(("TurretB", 2), (gallery.Type, gallery.Count));
		Assert.Equal(new[] { Color.black, Color.red, Color.black, Color.red, Color.white }, Colors());

		// Shooting start turns its button red. By 0.55 seconds the canvas is hidden and the first
		// enemy stands at S0. Half a second later the second enemy has spawned, both TurretB as
		// the count of 2 asks.
		ShootAt(buttons[4].transform.position);
		Assert.Equal(Color.red, buttons[4].Background.color);
		Wait(0.55f);
		Assert.True(!gallery.GetComponent<Canvas>().enabled && Logged("enemy.gallery.start"));
		Assert.Equal(new[] { V(-5, 1, 25) }, Enemies());
		Wait(0.5f);
		Assert.Equal(new[] { "TurretB", "TurretB" }, All<Enemy>().Select(e => e.name));
		// Shooting a type button during a round leaves the type unchanged.
		ShootAt(buttons[0].transform.position);
		Assert.Equal("TurretB", gallery.Type);

		Hit();
		Wait(3.6f);
		// After a death the player respawns at the second point, (3,0,-2).
		AssertAt(V(3, 0, -2));
		// Clearing the round logs enemy.gallery.complete. The canvas comes back about a second
		// later, with the gallery enabled.
		KillEnemies();
		Assert.True(Logged("enemy.gallery.complete") && !gallery.GetComponent<Canvas>().enabled);
		Wait(1.05f);
		Assert.True(gallery.GetComponent<Canvas>().enabled && gallery.IsEnabled);
	}

	[Fact]
	public void TheRoguelikeRoomLocksOnceOnEntryAndOpensWhenItsBuzzersAreDestroyed()
	{
		EnemyPrefab("KamikazeBuzzer");
		RoguelikeChallenge room = null;
		Mission<SP01GameSession>(s =>
		{
			s.AmmoCount = 20;
			room = Add<RoguelikeChallenge>("Challenge", Vector3.zero);
			room.EnterTrigger = Box("Enter", V(0, 1, 5), V(4, 2, 2), trigger: true).gameObject.AddComponent<TriggerProxy>();
			room.Doors = new[] { Point("Door1", V(0, 1, -5)), Point("Door2", V(0, 1, 30)) };
			room.EnemySpawnPoints = new[] { Point("S0", V(-5, 1, 20)), Point("S1", V(5, 1, 20)) };
			Add<WonderBoxChallenge>("WonderBox", Vector3.zero).WonderBoxes = new[] { Add<GameObjectSpawner>("Box", Vector3.zero) };
		});
		// The doors start hidden.
		Assert.DoesNotContain(room.Doors, d => d.gameObject.activeSelf);
		Walk(V(0, 0, 5));
		Assert.Contains("TriggerProxy.OnEnter: " + Player.name, Log);
		Assert.True(room.Doors.All(d => d.gameObject.activeSelf));
		Assert.Equal(new[] { V(-5, 1, 20), V(5, 1, 20) }, Enemies());
		// Leaving and walking back in adds no enemies and no second OnEnter log, because the room
		// locks only once.
		Walk(Vector3.zero);
		Walk(V(0, 0, 5));
		Assert.Equal(2, Enemies().Length);
		Assert.Single(Log, l => l.StartsWith("TriggerProxy.OnEnter"));

		// The doors stay closed 1.4 seconds after the last buzzer dies and are open again by 1.6.
		KillEnemies();
		Wait(1.4f);
		Assert.True(room.Doors.All(d => d.gameObject.activeSelf));
		Wait(0.2f);
		Assert.DoesNotContain(room.Doors, d => d.gameObject.activeSelf);
	}

	/// <summary>A section's trigger volume with a renderer, a canvas and a member inside it.</summary>
	static Section Part(string name, float z)
	{
		// Each section is 20 long around z, so A covers -10 to 10, B 20 to 40 and C 50 to 70.
		var section = Box(name, V(0, 5, z), V(20, 10, 20), trigger: true).gameObject.AddComponent<Section>();
		section.Renderers = new Renderer[] { Add<MeshRenderer>("Wall", V(0, -4, 0), section.gameObject) };
		section.Canvases = new[] { Add<Canvas>("Sign", V(0, -3, 0), section.gameObject) };
		section.Members = new[] { Add<SectionMember>("Prop", V(0, -4, 0), section.gameObject) };
		return section;
	}

	static bool Shown(Section section)
	{
		// The renderer, canvas, member and Visible flag must all agree, and their shared value is
		// returned.
		bool shown = section.Renderers[0].enabled;
		Assert.Equal(shown, section.Canvases[0].enabled);
		Assert.Equal(shown, section.Members[0].gameObject.activeSelf);
		Assert.Equal(shown, section.Visible);
		return shown;
	}

	[Fact]
	public void OnlyTheSectionsThePlayerIsInAndTheirNeighboursAreShown()
	{
		Section[] parts = null;
		Mission<SP01GameSession>(s =>
		{
			parts = new[] { Part("A", 0), Part("B", 30), Part("C", 60) };
			// Only A and B list each other as neighbours. C has none.
			parts[0].Sections = new[] { parts[1] };
			parts[1].Sections = new[] { parts[0] };
		});
		bool[] Visible() => parts.Select(Shown).ToArray();
		Wait(0.2f);
		// At the origin the player is in A, so A and its neighbour B are shown.
		Assert.Equal(new[] { true, true, false }, Visible());
		Walk(V(0, 0, 60));
		Assert.Equal(new[] { false, false, true }, Visible());
		Walk(V(0, 0, 30));
		Assert.Equal(new[] { true, true, false }, Visible());
		// AllActive holds only the section the player stands in, not the neighbours shown with it.
		Assert.Equal(new[] { parts[1] }, Section.AllActive);

		Walk(V(0, 0, 60));
		// Dying in C and respawning at the origin shows A and B again.
		Hit();
		Wait(3.7f);
		AssertAt(Vector3.zero);
		Assert.Equal(new[] { true, true, false }, Visible());
	}

	[Fact]
	public void SectionToolsBuildTheListsFromBoundsAndExpandByOneLevel()
	{
		Section a = null, b = null, c = null;
		Renderer inside = null;
		SectionMember member = null, linked = null;
		Canvas canvas = null;
		Mission<SP01GameSession>(s =>
		{
			// Layer 8 gets the name that CalcSections leaves out, so the Ignored renderer joins no
			// section.
			Host.SetLayerName(8, "Ignore Sections");
			// Zones 20 long that touch: A covers z -10 to 10, B 10 to 30 and C 30 to 50.
			Section Zone(string name, float z) => Box(name, V(0, 5, z), V(20, 10, 20), trigger: true).gameObject.AddComponent<Section>();
			(a, b, c) = (Zone("A", 0), Zone("B", 20), Zone("C", 40));
			// Only A and B update their neighbour lists. C's list stays as CalcSections leaves it.
			a.AutoUpdateNearSesions = b.AutoUpdateNearSesions = true;
			inside = Add<MeshRenderer>("Inside", V(0, 1, 0));
			// Sits at z 9.6, turned 45 degrees. The assertions show it joins neither A's nor B's
			// renderers.
			Add<MeshRenderer>("Straddling", V(0, 1, 9.6f)).transform.rotation = Quaternion.Euler(0, 45, 0);
			Add<MeshRenderer>("Ignored", V(0, 1, 0)).gameObject.layer = 8;
			Add<LineRenderer>("Line", V(0, 1, 0));
			// A renderer tagged Player is left out of every section.
			Host.SetTag(Add<MeshRenderer>("PlayerPart", V(0, 1, 0)).gameObject, "Player");
			// A member that has its own renderer and canvas appears only in Members.
			member = Add<SectionMember>("Member", V(0, 1, 0), null, typeof(MeshRenderer), typeof(Canvas));
			linked = Add<SectionMember>("Linked", V(0, 1, 0));
			linked.LinkToSection = c;
			Add<SectionMember>("Ignoring", V(0, 1, 0)).IgnoreSections = true;
			canvas = Add<Canvas>("Canvas", V(0, 1, 0));
			SectionTools.CalcSections();
		});
		Assert.Equal(new[] { inside }, a.Renderers);
		Assert.Empty(b.Renderers);
		Assert.Equal(new[] { member }, a.Members);
		Assert.Equal(new[] { linked }, c.Members);
		Assert.Equal(new[] { canvas }, a.Canvases);
		// Neighbours come from touching bounds, and a section's list includes itself, which Except
		// removes.
		Assert.Equal(new[] { b }, a.Sections.Except(new[] { a }));
		Assert.Equal(new[] { a, c }, b.Sections.Except(new[] { b }));

		// Expanding adds the neighbours' neighbours, one level only. A gains C through B, while C
		// keeps only itself.
		SectionTools.ExpandSections();
		Assert.Equal(new[] { a, b, c }, a.Sections.OrderBy(x => x.name));
		Assert.Equal(new[] { c }, c.Sections);
	}

	[Fact]
	public void EnergyLinkDropsItsShieldsWhenAllItsCoresAreShot()
	{
		Pooled("CoreDown");
		EnergyLink link = null;
		Mission<SP01GameSession>(s =>
		{
			s.AmmoCount = 10;
			link = Add<EnergyLink>("Link", Vector3.zero);
			link.EnergyCores = new[] { -4, 4 }.Select(x => Add<EnergyCore>("Core", V(x, 1, 10), null, typeof(BoxCollider))).ToArray();
			foreach (var core in link.EnergyCores) core.DestroyPrefabName = "CoreDown";
			link.EnergyShields = new[] { Box("Shield", V(0, 1, 20), V(10, 4, 1)).gameObject };
		});
		var cores = link.EnergyCores;
		// An explosion hit of 10 returns false, and the core stays.
		Assert.False(cores[0].ApplyHit(0, HitSourceType.Explosion, Vector3.zero, Vector3.zero, Vector3.zero, 10));
		ShootAt(cores[0].transform.position);
		// A shot destroys the core and places CoreDown at its position.
		Assert.True(cores[0] == null);
		Assert.Equal(V(-4, 1, 10), All<PoolItem>().Single(i => i.name == "CoreDown").transform.position);
		Assert.False(link.EnergyShields[0] == null);
		ShootAt(cores[1].transform.position);
		// The shield is destroyed only once both cores are gone.
		Assert.True(link.EnergyShields[0] == null);
	}

	[Fact]
	public void AMovingPlatformGoesBetweenItsPointsAndCarriesThePlayer()
	{
		MovingPlatform platform = null;
		Mission<SP01GameSession>(s =>
		{
			// The platform is a child of Level at (0,0,10).
			platform = Add<MovingPlatform>("Platform", Vector3.zero, Point("Level", V(0, 0, 10)).gameObject, typeof(BoxCollider), typeof(Rigidbody));
			platform.GetComponent<BoxCollider>().size = V(4, 1, 4);
			platform.GetComponent<Rigidbody>().isKinematic = true;
			Host.SetTag(platform.gameObject, "MovingPlatform");
			platform.StartPoint = V(0, 0.5f, 0);
			platform.EndPoint = V(10, 0.5f, 0);
			platform.MoveSpeed = 2;
		});
		Player.transform.position = V(0, 1, 10);
		Wait(2);
		// StartPoint now holds the world point, (0,0.5,0) moved by the parent's (0,0,10).
		Assert.Equal(V(0, 0.5f, 10), platform.StartPoint);
		// At speed 2 the platform is near x 4 after 2 seconds and near x 8 after 6. The player
		// rides on it at about y 1.
		Assert.InRange(platform.transform.position.x, 3.8f, 4.2f);
		Assert.InRange(Player.transform.position.x, 3.5f, 4.5f);
		Assert.InRange(Player.transform.position.y, 0.9f, 1.1f);
		Wait(4);
		Assert.InRange(platform.transform.position.x, 7.8f, 8.2f);
		Assert.InRange(Player.transform.position.x, 7.5f, 8.5f);
	}

	[Fact]
	public void PropsTurnOnTriggerOverTimeAndTowardThePlayer()
	{
		Transform gate = null, held = null;
		LevelPart06Rotate01 spinner = null;
		TargetToPlayer turret = null;
		Mission<SP01GameSession>(s =>
		{
			var turn = Box("Turnstile", V(0, 1, 5), V(2, 2, 2), trigger: true).gameObject.AddComponent<RotateOnTrigger>();
			turn.ObjectsToRotate = new[] { gate = Point("Gate", Vector3.zero) };
			turn.RotateVector = V(0, 90, 0);
			spinner = Add<LevelPart06Rotate01>("Spinner", Vector3.zero);
			// Sets the private Speed to 30 by name.
			Set(spinner, "Speed", 30f);
			held = Add<LevelPart06Rotate02>("Held", Vector3.zero, spinner.gameObject).transform;
			turret = Add<TargetToPlayer>("Turret", V(10, 1, 0));
			turret.RotateSpeed = 45;
		});
		Wait(1);
		// At 30 degrees per second the spinner reaches about 30 after one second. Its held child
		// keeps the identity world rotation while the parent turns.
		Assert.InRange(spinner.transform.eulerAngles.z, 30, 32);
		Assert.Equal(0, Quaternion.Angle(Quaternion.identity, held.rotation), 1);
		// The turret at (10,1,0) faces the player at the origin at yaw 270. Turning 45 degrees per
		// second from 360, it is near 315 after one second and reaches 270 by 2.1 seconds.
		Assert.InRange(turret.transform.eulerAngles.y, 310, 316);
		Wait(1.1f);
		Assert.Equal(270, turret.transform.eulerAngles.y, 1);

		Walk(V(0, 0, 5));
		// Each entry into the turnstile turns the gate a further 90 degrees: 90 on the first and
		// 180 on the second.
		Assert.Equal(90, gate.eulerAngles.y, 1);
		Walk(Vector3.zero);
		Walk(V(0, 0, 5));
		Assert.Equal(180, gate.eulerAngles.y, 1);
	}

	[Fact]
	public void HeldEnemiesAndStepByStepObjectsAppearInTurn()
	{
		GameObject[] bots = null, objects = null;
		Text log = null;
		Mission<SP01GameSession>(s =>
		{
			var hold = Add<HoldEnemy05>("Hold", Vector3.zero);
			// Bots under the hold stay hidden for 2 seconds.
			hold.HoldTimeout = 2;
			bots = Enumerable.Range(0, 2).Select(i => Add<Enemy>("Bot" + i, Vector3.zero, hold.gameObject).gameObject).ToArray();
			bots[0].GetComponent<Enemy>().BaseHealth = 3;
			var steps = Add<StepByStepActivation>("Steps", Vector3.zero);
			log = steps.LogText = Add<Text>("Log", Vector3.zero);
			objects = steps.Objects = Enumerable.Range(0, 2).Select(i => new GameObject("Part" + i)).ToArray();
			foreach (var part in objects) part.SetActive(false);
		});
		Wait(1.9f);
		// At 1.9 seconds no bot is active and the step log is empty.
		Assert.DoesNotContain(bots, b => b.activeSelf);
		Assert.Equal("", log.text);
		while (!bots[0].activeSelf) Host.Step();
		// The first bot keeps its health of 3 and holds this player. The second bot appears one
		// step later.
		Assert.Equal(3, bots[0].GetComponent<Enemy>().Health);
		Assert.Same(Player, Get<Player>(bots[0].GetComponent<Enemy>(), "player"));
		Assert.False(bots[1].activeSelf);
		Host.Step();
		Assert.True(bots[1].activeSelf);
		// A part is logged when it is announced but switches on about two seconds later. Part1
		// follows the same way two seconds on.
		Assert.Equal("Part0\n", log.text);
		Assert.False(objects[0].activeSelf);

		Wait(2.1f);
		Assert.True(objects[0].activeSelf);
		Wait(2);
		Assert.Equal("Part0\nPart1\n", log.text);
		Assert.False(objects[1].activeSelf);
		Wait(2);
		Assert.True(objects[1].activeSelf);
	}

	[Fact]
	public void CloneRoomAndSpawnRoomPlaceRoomsAtTheirMarkers()
	{
		// Scene is used here instead of Mission, so no mission session is built.
		var source = Host.Prefab("Source", typeof(Room));
		SpawnRoom spawn = null;
		Scene(() =>
		{
			var clone = Add<CloneRoom>("Clone", V(5, 0, 5));
			clone.transform.rotation = Quaternion.Euler(0, 90, 0);
			clone.Source = source;
			spawn = Add<SpawnRoom2>("Spawn", V(-5, 0, 0));
			spawn.transform.rotation = Quaternion.Euler(0, 180, 0);
		});
		var room = Object.FindObjectOfType<Room>();
		// The clone places an instance of Source at its marker's position and rotation.
		Assert.Equal(V(5, 0, 5), room.transform.position);
		Assert.Equal(90, room.transform.eulerAngles.y, 1);
		// RoomLoaded moves the room to the spawn marker's position and rotation.
		spawn.RoomLoaded(room);
		Assert.Equal(V(-5, 0, 0), room.transform.position);
		Assert.Equal(180, room.transform.eulerAngles.y, 1);
		Assert.Equal("Room2", spawn.Name);
	}
}
