/*
 * Drives whole missions and checks the player end to end: body and camera spawning, movement and
 * looking, weapons, ammo pickups, health, respawn, the mission exit, game over, pause and kill
 * combos. Each test builds its scene with base-class helpers such as Mission, Scene, Box, Child
 * and Pooled. It then advances frames with Host.Step or simulated seconds with Wait, while setting
 * keys, mouse buttons and axes through Host. Assertions read component state and the captured Log.
 * Target records each hit it receives, in order, so the shooting test can compare damage amounts.
 */
using System;
using System.Linq;
using Oblerio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The player in a mission.</summary>
public class PlayerTests : MissionWorld
{
	[Fact]
	public void TheBodySpawnsWithTheSessionsAmmoAndEveryListenerHearsOfIt()
	{
		// Both variables are filled by spawn listeners. early registers inside the mission setup,
		// before the body exists; late registers after the mission has spawned it. Both must end
		// up holding the same body.
		LocalPlayer early = null, late = null;
		Mission<SP01GameSession>(session =>
		{
			// The session's ammo count is set before spawn and becomes the body's starting ammo,
			// checked below as 25.
			session.AmmoCount = 25;
			PlayerBodySpawn.OnLocalPlayerSpawn(p => early = p);
		});
		PlayerBodySpawn.OnLocalPlayerSpawn(p => late = p);

		Assert.NotNull(Player);
		Assert.Same(Player, early);
		Assert.Same(Player, late);
		// Calling Spawn again returns the existing body instead of creating a second one, and the
		// next line confirms that only one LocalPlayer exists.
		Assert.Same(Player, PlayerBodySpawn.Spawn());
		Assert.Single(Object.FindObjectsOfType<LocalPlayer>());
		Assert.Equal(25, Player.Shoot.AmmoCount);
		Assert.NotNull(Player.Camera);
		// An explosion hit of 10 empties health. The death must reach analytics, so each log line
		// has its [AnalyticsApi] prefix removed before the comparison.
		Player.Health.ApplyHit(0, HitSourceType.Explosion, Vector3.zero, Vector3.zero, Vector3.zero, 10);
		Assert.Contains("player.dead", Log.Select(l => l.Replace("[AnalyticsApi] ", "")));
	}

	[Fact]
	public void TheCameraRigSpawnsForEachListenerAndAutoTakesTheCardboardPathWithoutAHeadset()
	{
		Mission<SP01GameSession>();
		Assert.IsType<StandardPlayerCamera>(Player.Camera);
		PlayerCamera heard = null;
		CameraSpawn.OnCameraSpawn(cam => heard = cam);
		Assert.Same(Player.Camera, heard);
		// The spawn object itself carries no Camera component; the camera belongs to the rig it
		// creates.
		Assert.Null(Object.FindObjectOfType<CameraSpawn>().GetComponent<Camera>());

		// Reset clears the host, so the second half runs with only the Cardboard prefabs
		// registered under the asset names the spawner loads.
		Host.Reset();
		var rig = Host.Prefab("CardboardCamera", typeof(CardboardPlayerCamera), typeof(AlignCameraSettings));
		// The camera rig prefab gets a child named Camera with a Camera component before it is
		// registered.
		Child(rig, "Camera", Vector3.zero, typeof(Camera));
		Host.RegisterAsset("CardboardCamera", rig);
		Host.RegisterAsset("CardboardCameraManager", Host.Prefab("CardboardCameraManager", typeof(Cardboard)));
		// The listener is registered while the scene is built, before the spawner's first frame
		// runs. With no headset, the next Step is expected to choose the Cardboard type and bring
		// up Cardboard.SDK from the registered manager asset.
		Scene(() => Make<CameraSpawn>().OnSpawn(cam => heard = cam));
		Host.Step();
		Assert.IsType<CardboardPlayerCamera>(heard);
		Assert.NotNull(Cardboard.SDK);
		Assert.Equal(CameraSpawn.CameraType.Cardboard, Object.FindObjectOfType<CameraSpawn>().Type);
	}

	[Fact]
	public void MoveRunAndJumpDriveTheBodyAlongTheCameraDirection()
	{
		Mission<SP01GameSession>();
		// Camera input is disabled so the scripted yaw of 90 degrees stays fixed while the keys
		// drive the body.
		Player.Camera.DisableInput();
		Player.Camera.Direction.rotation = Quaternion.Euler(0, 90, 0);
		// With RunSpeed at 2, one second of running is expected to cover about twice one second of
		// walking: 20 to 26 units against 9 to 13.
		Set(Player.Move, "RunSpeed", 2f);
		// Five frames let the body settle on the ground before any input.
		Host.Step(5);
		Assert.True(Player.Move.IsGrounded);

		Host.SetKey(KeyCode.W, true);
		Wait(1);
		var walked = Player.transform.position;
		// With the camera at yaw 90, W moves the body along +x. x grows, z stays within 0.1 of
		// zero, and the body turns to face 90 degrees.
		Assert.InRange(walked.x, 9, 13);
		Assert.InRange(Math.Abs(walked.z), 0, 0.1f);
		Assert.Equal(90, Player.transform.eulerAngles.y, 1);
		var animator = Player.Move.Model.GetComponent<Animator>();
		Assert.True(animator.floats["speed"] > 0.5f);
		Assert.True(animator.floats["direct_speed"] > 0.5f);

		Host.SetKey(KeyCode.LeftShift, true);
		Wait(1);
		Assert.InRange(Player.transform.position.x - walked.x, 20, 26);
		Host.SetKey(KeyCode.W, false);
		Host.SetKey(KeyCode.LeftShift, false);
		// Releasing both keys and waiting half a second lets the body come to rest before the
		// jump.
		Wait(0.5f);

		Host.SetKey(KeyCode.Space, true);
		Wait(0.2f);
		// After 0.2 s of holding Space the body is airborne above 1 unit. Two seconds later it
		// must be grounded again, within 0.05 of y zero.
		Assert.False(Player.Move.IsGrounded);
		Assert.True(Player.transform.position.y > 1);
		Wait(2);
		Assert.True(Player.Move.IsGrounded);
		Assert.InRange(Player.transform.position.y, -0.05f, 0.05f);
	}

	[Fact]
	public void Player03TurnsTheBodyLevelTowardTheMoveAxes()
	{
		// Player03 runs on a bare Animator body outside any mission, so only its own turning and
		// its speed parameter are exercised.
		Scene(() => Make<Animator>("Body").gameObject.AddComponent<Player03>());
		var body = Object.FindObjectOfType<Player03>().transform;
		Host.SetAxis("Horizontal", 1);
		Wait(1);
		Assert.Equal(1, body.GetComponent<Animator>().floats["speed"]);
		// A Horizontal axis of 1 sets speed to 1 and turns the body toward +x, to a yaw between 45
		// and 135 after one second. Pitch and roll stay exactly zero.
		Assert.Equal((0f, 0f), (body.eulerAngles.x, body.eulerAngles.z));
		Assert.InRange(body.eulerAngles.y, 45, 135);
		Host.SetAxis("Horizontal", 0);
		// Once the axis is back at zero, the yaw recorded here must not change, so the body keeps
		// its last heading.
		float y = body.eulerAngles.y;
		Wait(0.5f);
		Assert.Equal(y, body.eulerAngles.y);
	}

	[Fact]
	public void MouseAndGamepadTurnTheCameraWithinItsLimits()
	{
		Mission<SP01GameSession>();
		var look = Player.Camera.GetComponent<MouseLook>();
		// Ten frames before any input let the camera settle, so the yaw measured later comes from
		// the mouse alone.
		Host.Step(10);
		Host.SetAxis("Mouse X", 1);
		Host.SetAxis("Mouse Y", 3);
		Wait(1);
		Host.SetAxis("Mouse X", 0);
		Host.SetAxis("Mouse Y", 0);
		Host.Step(20);
		float yaw = Player.Camera.Direction.eulerAngles.y;
		// One second of Mouse X at 1 turns the yaw into the 280 to 310 range. Mouse Y at 3 drives
		// the pitch to its limit, which eulerAngles reports as 270, that is minus 90 in the 0 to
		// 360 range.
		Assert.InRange(yaw, 280, 310);
		Assert.Equal(270, Player.Camera.Direction.eulerAngles.x, 1);

		// At sensitivity 90, a full left stick (-1) held for one second should lower the yaw by 90
		// degrees, within 2 either way.
		look.GamepadLookSensitivity = 90;
		Host.SetAxis("joystick 1 analog 2", -1);
		Wait(1);
		Assert.InRange(Player.Camera.Direction.eulerAngles.y, yaw - 92, yaw - 88);
	}

	[Fact]
	public void GamePadLookTurnsInTheModeKeptInPlayerPrefs()
	{
		Mission<SP01GameSession>();
		var yaw = new GameObject("Yaw").transform;
		var pad = new GameObject("Pad").AddComponent<GamePadLook>();
		// One bare transform serves as both the yaw target and the pitch target, so only
		// GamePadLook moves it.
		pad.YawTarget = pad.PitchTarget = yaw;
		pad.Sensitivity = 100;
		Host.Step();

		// Turn holds the stick for the given time, releases it, steps two frames and returns the
		// yaw change wrapped into -180..180. For example, from 350 to 20: (20 - 350 + 540) % 360 -
		// 180 = 30.
		float Turn(float stick, float seconds)
		{
			float before = yaw.eulerAngles.y;
			Host.SetAxis("joystick 1 analog 2", stick);
			Wait(seconds);
			Host.SetAxis("joystick 1 analog 2", 0);
			Host.Step(2);
			return ((yaw.eulerAngles.y - before + 540) % 360) - 180;
		}

		// In the starting mode at sensitivity 100, stick 0.3 held for one second turns 30 degrees.
		// After one toggle the mode is Constant, where 0.3 turns nothing and -0.6 turns -50.
		Assert.Equal(30, Turn(0.3f, 1), 0);
		GamePadLook.ToggleSettings();
		Assert.Equal(GamePadLook.RotateMode.Constant, GamePadLook.GetSettings());
		Assert.Equal(0, Turn(0.3f, 1), 0);
		Assert.Equal(-50, Turn(-0.6f, 1), 0);
		GamePadLook.ToggleSettings();
		// The next mode turns 45 degrees for a full stick held one second, and the mode after that
		// turns 90 in only 0.4 s. A fourth toggle wraps back to Raw, saved as 0 under the
		// look-mode key.
		Assert.Equal(45, Turn(1, 1), 0);
		GamePadLook.ToggleSettings();
		Assert.Equal(30 * 3, Turn(1, 0.4f), 0);
		GamePadLook.ToggleSettings();
		Assert.Equal(GamePadLook.RotateMode.Raw, GamePadLook.GetSettings());
		Assert.Equal(0, PlayerPrefs.GetInt("settings.input.gamepad.look.mode"));
	}

	[Fact]
	public void TheCameraTargetRootFollowsTheBodysVelocity()
	{
		Mission<SP01GameSession>();
		var settings = Player.Camera.GetComponent<AlignCameraSettings>();
		// Amplitude 1 on every axis and a lerp rate of 0.5 keep the offset easy to bound. After
		// one second of walking, the root's local z lies between 1 and 2; two seconds after
		// stopping, it is back within 0.1 of zero.
		settings.TergetRootAmplitude = new Vector3(1, 1, 1);
		settings.TergetRootLerpRate = 0.5f;
		var root = Child(Player.gameObject, "TargetRoot", Vector3.zero, typeof(PlayerCameraTergetRoot));
		Host.SetKey(KeyCode.W, true);
		Wait(1);
		Assert.InRange(root.transform.localPosition.z, 1, 2);
		Host.SetKey(KeyCode.W, false);
		Wait(2);
		Assert.InRange(root.transform.localPosition.z, 0, 0.1f);
	}

	[Fact]
	public void EachWeaponShootsTheAimWithItsDamageAndAmmoAndTheCanvasShowsTheActiveOne()
	{
		// Eight rounds cover exactly the three weapons' shots traced below: 1, then 5, then 2,
		// ending at 0.
		Mission<SP01GameSession>(s => s.AmmoCount = 8);
		Player.Camera.DisableInput();
		// The target is a 6 by 6 box 10 units ahead, wide enough to catch both shotgun pellets at
		// the narrowed 0.05 spread.
		var target = Box("Target", new Vector3(0, 1, 10), new Vector3(6, 6, 1)).gameObject.AddComponent<Target>();
		var canvas = new GameObject("WeaponsCanvas").AddComponent<WeaponsCanvas>();
		canvas.Weapons = Player.Shoot;
		canvas.ActiveColor = Color.red;
		canvas.GamepadIcon = new GameObject("GamepadIcon");
		// Three icons, one per weapon in Weapons order; index 1 is the HeavyRifle's icon, checked
		// after the first switch.
		canvas.Icons = Enumerable.Range(0, 3).Select(i => new GameObject("Icon").AddComponent<Image>()).ToArray();
		((Shootgun)Player.Shoot.Weapons[2]).Spread = 0.05f;
		Wait(0.5f);

		// Shoot holds the mouse button for exactly one frame and then waits 0.3 s, so each call
		// fires once. Switch taps Q the same way but waits only one extra frame.
		void Shoot()
		{
			Host.SetMouseButton(0, true);
			Host.Step();
			Host.SetMouseButton(0, false);
			Wait(0.3f);
		}
		void Switch()
		{
			Host.SetKey(KeyCode.Q, true);
			Host.Step();
			Host.SetKey(KeyCode.Q, false);
			Host.Step();
		}

		Shoot();
		// The first weapon hits once for 1 and costs 1 round, leaving 7, and a pooled Hit effect
		// appears.
		Assert.Equal(new[] { (HitSourceType.PlayerShoot, 1) }, target.Hits);
		Assert.Equal(7, Player.Shoot.AmmoCount);
		Assert.Contains(Object.FindObjectsOfType<PoolItem>(), item => item.name == "Hit");

		Switch();
		Assert.IsType<HeavyRifle>(Player.Shoot.CurrentWeapon);
		Assert.Equal(Color.red, canvas.Icons[1].color);
		Assert.True(canvas.Icons[1].enabled);
		Shoot();
		// The second weapon deals 6 in a single hit and costs 5 rounds, leaving 2.
		Assert.Equal((HitSourceType.PlayerShoot, 6), target.Hits.Last());
		Assert.Equal(2, Player.Shoot.AmmoCount);

		Switch();
		Shoot();
		// The shotgun lands two hits of 2 and uses the last 2 rounds. At zero ammo the aim object
		// is hidden.
		Assert.Equal(new[] { (HitSourceType.PlayerShoot, 2), (HitSourceType.PlayerShoot, 2) }, target.Hits.Skip(2));
		Assert.Equal(0, Player.Shoot.AmmoCount);
		Assert.False(Player.Camera.Aim.gameObject.activeSelf);

		// With no ammo, a shot adds no hit but still plays exactly one sound, counted through the
		// audio source's play counter.
		int plays = Player.Shoot.AudioSource.plays;
		Shoot();
		Assert.Equal(4, target.Hits.Count);
		Assert.Equal(plays + 1, Player.Shoot.AudioSource.plays);
		// Switching past the last weapon wraps back to the AssaultRifle; 1.1 s later the first
		// icon is disabled.
		Switch();
		Assert.IsType<AssaultRifle>(Player.Shoot.CurrentWeapon);
		Wait(1.1f);
		Assert.False(canvas.Icons[0].enabled);
	}

	/// <summary>
	/// Registers the pooled ammo pickup as a kinematic rigidbody with a trigger sphere, so
	/// overlapping the body raises trigger events without physics pushing the pickup.
	/// </summary>
	static GameObject AmmoPrefab()
	{
		var prefab = Pooled("AmmoPickup", typeof(SphereCollider), typeof(Rigidbody), typeof(AmmoPickup), typeof(PhysicsBox));
		prefab.GetComponent<SphereCollider>().isTrigger = true;
		prefab.GetComponent<Rigidbody>().isKinematic = true;
		return prefab;
	}

	[Fact]
	public void AnAmmoPickupGivesItsAmmoAndComesBackAfterItsInterval()
	{
		// The prefab is registered before the mission so the spawner can pool it.
		AmmoPrefab();
		AmmoPickupSpawner spawner = null;
		Mission<SP01GameSession>(s => s.AmmoCount = 5);
		// The spawner sits 6 units ahead at height 1, gives 30 rounds per pickup and spawns again
		// 2 s after a pickup is taken.
		spawner = new GameObject("AmmoSpawner").AddComponent<AmmoPickupSpawner>();
		spawner.transform.position = new Vector3(0, 1, 6);
		spawner.AmmoCount = 30;
		spawner.Interval = 2;
		int picked = 0;
		spawner.OnPickuped += s => picked++;
		Host.Step();
		var pickup = Object.FindObjectOfType<AmmoPickup>();
		Assert.Equal(30, pickup.AmmoCount);

		// Moving the body under the pickup makes them overlap. Two frames later ammo is 5 + 30 =
		// 35, the pickup event has fired once and the pickup is inactive.
		Player.transform.position = new Vector3(0, 0, 6);
		Host.Step(2);
		Assert.Equal(35, Player.Shoot.AmmoCount);
		Assert.Equal(1, picked);
		Assert.False(pickup.gameObject.activeSelf);
		// One second later no pickup is active. By 2.1 s the interval has passed and a new pickup
		// has appeared on the body, which still stands there, so ammo becomes 35 + 30 = 65.
		Wait(1);
		Assert.Null(Object.FindObjectOfType<AmmoPickup>());
		Wait(1.1f);
		Assert.Equal(65, Player.Shoot.AmmoCount);
	}

	[Fact]
	public void AnEmptyGunBringsAFrozenPickupAndAPickupLeavingThePlayAreaIsReset()
	{
		AmmoPrefab();
		AmmoPickupSpawnerOnEmpty spawner = null;
		Mission<SP01GameSession>(s =>
		{
			s.AmmoCount = 1;
			spawner = new GameObject("OnEmpty").AddComponent<AmmoPickupSpawnerOnEmpty>();
			spawner.transform.position = new Vector3(0, 3, 8);
			// The spawner removes both physics parts from what it spawns and spawns on load. The
			// bounding area is a large box 20 units below the floor.
			spawner.RemoveRigidbody = spawner.RemovePhysicsBox = spawner.SpawnOnLoad = true;
			Box("Area", new Vector3(0, -20, 0), new Vector3(1000, 10, 1000)).gameObject.AddComponent<BoundingArea>();
		});
		// With one round left the gun is not empty, so nothing has spawned after 1.1 s. Consuming
		// that round spawns the pickup immediately.
		Wait(1.1f);
		Assert.Null(spawner.SpawnedPickup);

		Player.Shoot.ConsumeAmmo(1);
		var pickup = spawner.SpawnedPickup;
		// The spawned pickup is frozen: kinematic, with PhysicsBox disabled, and still exactly at
		// the spawner's position a second later.
		Assert.True(pickup.GetComponent<Rigidbody>().isKinematic);
		Assert.False(pickup.GetComponent<PhysicsBox>().enabled);
		Wait(1);
		Assert.Equal(new Vector3(0, 3, 8), pickup.transform.position);

		int resets = 0;
		var reset_at = Vector3.zero;
		pickup.OnReset += p =>
		{
			resets++;
			reset_at = p.transform.position;
		};
		// Physics is switched back on and the pickup is moved 250 units sideways. As it falls into
		// the bounding area, it is expected to reset to the spawner's position, which the handler
		// records.
		var body = pickup.GetComponent<Rigidbody>();
		body.isKinematic = false;
		body.useGravity = true;
		pickup.GetComponent<SphereCollider>().isTrigger = false;
		pickup.transform.position = new Vector3(250, 0, 0);
		Wait(3);
		Assert.True(resets > 0);
		Assert.Equal(new Vector3(0, 3, 8), reset_at);

		// The pickup is frozen again and placed on the body. Collecting it takes ammo from 0 to
		// 30, clears SpawnedPickup, and restores both the non-kinematic rigidbody and PhysicsBox.
		pickup.GetComponent<SphereCollider>().isTrigger = true;
		body.isKinematic = true;
		pickup.transform.position = new Vector3(0, 1, 8);
		Player.transform.position = new Vector3(0, 0, 8);
		Host.Step(2);
		Assert.Equal(30, Player.Shoot.AmmoCount);
		Assert.Null(spawner.SpawnedPickup);
		Assert.False(body.isKinematic);
		Assert.True(pickup.GetComponent<PhysicsBox>().enabled);
	}

	[Fact]
	public void HitsTakeHealthShowTheMarkerAndZeroHealthRaisesDeathOnce()
	{
		Pooled("Boom", typeof(Explosion));
		Mission<SP01GameSession>();
		var marker = Player.GetComponent<PlayerHitMarker>();
		// health is only the local copy that the health-changed event updates. The explosion 3
		// units away brings it from 10 to 7.
		int deaths = 0, health = 10;
		Player.Health.OnPlayerDead += (p, source) => deaths++;
		Player.Health.OnPlayerHealthChanged += (p, amount) => health = amount;

		var boom = (Explosion)PoolManager.Pool("Boom", new Vector3(0, 1, 3), Quaternion.identity);
		Assert.Equal(7, health);
		// Right after the hit, the marker's renderer shows HitMaterial; ten frames later it has
		// switched to another material.
		Assert.Same(marker.HitMaterial, marker.HitRenderers[0].material);
		Host.Step(10);
		Assert.NotSame(marker.HitMaterial, marker.HitRenderers[0].material);

		// A trigger box with LaserDamage sits 5 units ahead. Placing the body inside it drains
		// health to 0 within two frames and raises the death event once.
		var laser = Box("Laser", new Vector3(0, 1, 5), Vector3.one, trigger: true).gameObject.AddComponent<LaserDamage>();
		Player.transform.position = new Vector3(0, 0, 5);
		Host.Step(2);
		Assert.Equal(0, health);
		Assert.Equal(1, deaths);
		// Once the player is dead, ApplyHit returns false and the death count stays at 1.
		Assert.False(Player.Health.ApplyHit(0, HitSourceType.EnemyShoot, Vector3.zero, Vector3.zero, Vector3.zero, 1));
		Assert.Equal(1, deaths);
	}

	[Fact]
	public void ADeadPlayerRespawnsAtASpawnPointWithHealthAndAmmoBack()
	{
		// The session gives 12 rounds; after 10 are spent, the respawn must restore all 12, not
		// the 2 that are left.
		Mission<SP01GameSession>(s => s.AmmoCount = 12);
		// The SpawnPoint-tagged object is placed far from the body, so ending up at (5, 0, 5)
		// proves the body was moved there.
		var point = GameObject.FindGameObjectWithTag("SpawnPoint").transform;
		point.position = new Vector3(5, 0, 5);
		Player.transform.position = new Vector3(-5, 0, -5);
		Player.Shoot.ConsumeAmmo(10);

		Player.Health.ApplyHit(0, HitSourceType.EnemyShoot, Vector3.zero, Vector3.zero, Vector3.zero, 10);
		// The death hit spawns the Explosion-01 pool item and hides the body. The effect is gone
		// by 1.2 s and the body stands at the spawn point by 3.2 s, but its collider only returns
		// between 3.2 s and 3.8 s.
		Assert.Contains(Object.FindObjectsOfType<PoolItem>(), item => item.name == "Explosion-01");
		Assert.False(Player.BodyCollider.enabled);
		Assert.False(Player.BodyModel.gameObject.activeSelf);
		Wait(1.2f);
		Assert.DoesNotContain(Object.FindObjectsOfType<PoolItem>(), item => item.name == "Explosion-01");
		Wait(2);
		Assert.Equal(new Vector3(5, 0, 5), Player.transform.position);
		Assert.False(Player.BodyCollider.enabled);
		Wait(0.6f);
		Assert.True(Player.BodyCollider.enabled);
		Assert.Equal(10, Player.Health.HealthAmount);
		Assert.Equal(12, Player.Shoot.AmmoCount);
	}

	[Fact]
	public void WithoutASpawnPointTheRespawnLogsItsError()
	{
		// spawn_point: false builds the mission without a SpawnPoint-tagged object, and the
		// respawn logic reports the missing point in the log.
		Mission<SP01GameSession>(spawn_point: false);
		Assert.Contains("[PlayerSpawnPosition] no Spawn Point", Log);
	}

	[Fact]
	public void TheExitCompletesTheMissionOnceAndKeepsTheBestTime()
	{
		Sound("Exit");
		MissionExit exit = null;
		var session = Mission<SP01GameSession>(s =>
		{
			exit = Box("Exit", new Vector3(0, 1, 10), new Vector3(2, 2, 2), trigger: true).gameObject.AddComponent<MissionExit>();
			exit.Image = Make<Image>();
			exit.Color1 = Color.white;
			exit.Color2 = Color.red;
			exit.SoundName = "Exit";
		});
		// The image starts in Color1. Entering the trigger after 5 s of play switches it to
		// Color2, disables movement and hides the aim.
		Assert.Equal(Color.white, exit.Image.color);
		Wait(5);
		var player = Player;
		player.transform.position = new Vector3(0, 0, 10);
		Host.Step();
		Assert.Equal(Color.red, exit.Image.color);
		Assert.False(player.Move.enabled);
		Assert.False(player.Camera.Aim.gameObject.activeSelf);
		// Complete is called directly. The next frame loads MissionComplete, whose params carry
		// the level name and an elapsed time just over 5 s.
		session.Complete();
		Host.Step();

		Assert.Single(Log, "[AnalyticsApi] level.complete");
		Assert.Equal("MissionComplete", Application.loadedLevelName);
		var param = Object.FindObjectOfType<MissionCompleteParams>();
		Assert.Equal("Test", param.Level);
		Assert.InRange(param.Time, 5, 5.2f);
		// The best time is stored as JSON under game.level.time and formatted as m:ss. An unknown
		// level returns the fallback string.
		Assert.Equal("0:05", MissionTimer.GetLevelTimeString("Test", "-"));
		Assert.Equal("-", MissionTimer.GetLevelTimeString("Other", "-"));
		Assert.Contains("\"level\":\"Test\"", PlayerPrefs.GetString("game.level.time"));

		// SetLevelTime keeps only the smaller time: 9 does not replace 5, but 3 does.
		MissionTimer.SetLevelTime("Test", 9);
		Assert.Equal("0:05", MissionTimer.GetLevelTimeString("Test", "-"));
		MissionTimer.SetLevelTime("Test", 3);
		Assert.Equal("0:03", MissionTimer.GetLevelTimeString("Test", "-"));
	}

	[Fact]
	public void GameOverHidesTheBodyAndLoadsGameOver()
	{
		var session = Mission<SP01GameSession>();
		// Exec disables the body's collider at once. The scene is still Test at 2.9 s and has
		// become GameOver by 3.1 s.
		session.GetComponent<GameOverSequence>().Exec(Player);
		Assert.False(Player.BodyCollider.enabled);
		Wait(2.9f);
		Assert.Equal("Test", Application.loadedLevelName);
		Wait(0.2f);
		Assert.Equal("GameOver", Application.loadedLevelName);
	}

	/// <summary>The pause menu's prefab and spawner in the scene: its menu camera spawn and a resume button.</summary>
	static void PauseMenu()
	{
		var menu = Host.Prefab("PauseMenu", typeof(PauseMenu), typeof(AlignMenuCamera));
		var spawn = Host.Prefab("MenuCameraSpawn", typeof(CameraSpawn));
		// The type is set explicitly on the spawn prefab, so the menu camera always comes up as
		// the standard rig.
		spawn.GetComponent<CameraSpawn>().Type = CameraSpawn.CameraType.Standart;
		menu.GetComponent<PauseMenu>().CameraSpawnPrefab = spawn.GetComponent<CameraSpawn>();
		Child(menu, "Resume", new Vector3(0, 0, 5), typeof(BoxCollider), typeof(Image), typeof(UnpauseMenuButton));
		// The spawner is created in the current scene, so this helper must be called while a scene
		// or mission is being built.
		Make<PauseMenuSpawn>().Prefab = menu;
	}

	[Fact]
	public void PauseStopsTimeAndShowsTheMenuUntilBackOrTheResumeButton()
	{
		Mission<SP01GameSession>(s =>
		{
			PauseMenu();
			// With AutoSpawn off, the test can press Pause before any body exists.
			Object.FindObjectOfType<PlayerBodySpawn>().AutoSpawn = false;
		});
		var pause = Object.FindObjectOfType<PauseMenu>();
		var resume = pause.transform.FindChild("Resume").GetComponent<UnpauseMenuButton>();
		// Before the body spawns, Pause does nothing; the first press after it opens the menu.
		Press(KeyCode.P, 2);
		Assert.Equal(1, GameTime.Scale);
		PlayerBodySpawn.Spawn();
		Assert.False(resume.gameObject.activeSelf);

		// Pausing sets GameTime.Scale to 0, deactivates the player camera and shows the menu.
		// Holding W for 0.5 s then moves the body not at all.
		Press(KeyCode.P, 2);
		Assert.Equal(0, GameTime.Scale);
		Assert.False(Player.Camera.gameObject.activeSelf);
		Assert.True(resume.gameObject.activeSelf);
		var z = Player.transform.position.z;
		Host.SetKey(KeyCode.W, true);
		Wait(0.5f);
		Assert.Equal(z, Player.transform.position.z);
		Host.SetKey(KeyCode.W, false);

		// Escape closes the menu and restores scale 1. Reopening the menu and clicking Resume does
		// the same within two frames.
		Press(KeyCode.Escape, 2);
		Assert.Equal(1, GameTime.Scale);
		Assert.True(Player.Camera.gameObject.activeSelf);
		Assert.False(resume.gameObject.activeSelf);

		Press(KeyCode.P, 2);
		resume.Click();
		Host.Step(2);
		Assert.Equal(1, GameTime.Scale);
		Assert.True(Player.Camera.gameObject.activeSelf);
	}

	[Fact]
	public void KillsWithinASecondChainIntoACombo()
	{
		var enemy = Pooled("Buzzer", typeof(Enemy));
		Mission<SP01GameSession>(s =>
		{
			var counter = Host.Prefab("KillComboCounter", typeof(KillComboCounter));
			var combo = counter.GetComponent<KillComboCounter>();
			combo.Canvas = Child(counter, "Canvas", Vector3.zero, typeof(Canvas)).GetComponent<Canvas>();
			combo.Text = Child(combo.Canvas.gameObject, "Text", Vector3.zero, typeof(Text)).GetComponent<Text>();
			// Only the first color is white, and the x3 combo below is asserted red.
			combo.Colors = new[] { Color.white, Color.red, Color.red, Color.red, Color.red };
			Make<ComboCounterSpawner>().Prefab = counter;
			// Two spawners share the same prefab, yet only one counter exists afterwards.
			Make<ComboCounterSpawner>("Second").Prefab = counter;
			PauseMenu();
		});
		var text = Object.FindObjectOfType<KillComboCounter>().Text;
		Assert.Single(Object.FindObjectsOfType<KillComboCounter>());

		// Kill pools an enemy, kills it and steps 5 frames, well inside the one-second chaining
		// window.
		Enemy Kill()
		{
			var e = (Enemy)PoolManager.Pool("Buzzer", new Vector3(0, 1, 5), Quaternion.identity);
			e.OnDead();
			Host.Step(5);
			return e;
		}

		// A single kill shows no text. The second kill shows x2 at normal speed.
		Kill();
		Assert.Equal("", text.text);
		Kill();
		Assert.Equal("COMBO x2", text.text);
		Assert.Equal(1, GameTime.Scale);
		// UseInCombo is cleared only after OnDead has already counted the kill, so this kill still
		// makes x3 and slows time to one third.
		Kill().UseInCombo = false;
		Assert.Equal("COMBO x3", text.text);
		Assert.Equal(1 / 3f, GameTime.Scale, 3);
		Assert.Equal(Color.red, text.color);
		// Paused in the slow motion, the game stays paused; the recovery goes on after the pause.
		Press(KeyCode.P, 2);
		// 150 frames spent paused leave the scale at 0. After Escape the scale is between 0.3 and
		// 0.5, and another 150 frames bring it back to 1.
		Host.Step(150);
		Assert.Equal(0, GameTime.Scale);
		Press(KeyCode.Escape, 2);
		Assert.InRange(GameTime.Scale, 0.3f, 0.5f);
		Host.Step(150);
		Assert.Equal(1, GameTime.Scale);
		// A kill after the slow motion has ended leaves the text at x3. 200 frames later the text
		// is empty and a kill.combo event has been logged.
		Kill();
		Assert.Equal("COMBO x3", text.text);
		Host.Step(200);
		Assert.Equal("", text.text);
		Assert.Contains("[AnalyticsApi] kill.combo", Log);
	}
}

/// <summary>A target that records the hits it takes.</summary>
public class Target : MonoBehaviour, IHitHandler
{
	/// <summary>
	/// Each hit appends its source type and amount in the order hits arrive, which the shooting
	/// test compares element by element.
	/// </summary>
	public readonly System.Collections.Generic.List<(HitSourceType Type, int Amount)> Hits = new System.Collections.Generic.List<(HitSourceType, int)>();

	public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount)
	{
		Hits.Add((source_type, amount));
		return false;
	}
}
