/*
 * Runs each enemy type, its bullets and explosions through simulated frames of a mission and
 * checks movement, firing, damage, death and reuse from the pool. Each test first builds prefabs:
 * it adds components to pooled roots and children and sets their public fields. It then calls
 * Start to begin the mission, and only after that spawns copies with Pool and advances time with
 * Wait or Host.Step. Damage comes either from real player shots through Fire or directly through
 * Hit. Results are read from the health field, from counts of active pooled items and played
 * sounds, and from the enemies' own state.
 */
using System;
using System.Linq;
using Oblerio;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The enemies, their shots and explosions, pooled with the player in a mission.</summary>
public class EnemyTests : MissionWorld
{
	/// <summary>
	/// Starts at the player's full health and is overwritten only by OnPlayerHealthChanged once
	/// Start has subscribed, so an assert of 10 means no hit has landed yet.
	/// </summary>
	int health = 10;

	void Start(Action<SP01GameSession> extra = null)
	{
		// The extra callback runs inside the mission setup after ammo is set to 100, which lets a
		// test add scene objects there (the ExplosionManager1 test adds its manager this way).
		Mission<SP01GameSession>(s =>
		{
			s.AmmoCount = 100;
			extra?.Invoke(s);
		});
		Player.Health.OnPlayerHealthChanged += (p, amount) => health = amount;
		// Camera input is turned off so that Fire alone decides where the player aims, by placing
		// Aim directly.
		Player.Camera.DisableInput();
	}

	/// <summary>A pooled prefab whose root carries the given components, the last one returned.</summary>
	static T Prefab<T>(string name, params Type[] components) where T : Component
	{
		// The component T is appended last, so the root gets the other components first. For
		// example, Prefab<Enemy01>("Drone", AudioSource, MovementMotor) passes [AudioSource,
		// MovementMotor, Enemy01], and GetComponent then returns the Enemy01.
		return Pooled(name, components.Append(typeof(T)).ToArray()).GetComponent<T>();
	}

	/// <summary>Gives the object a renderer and its hit marker a hit material; returns the renderer.</summary>
	static MeshRenderer Marked(GameObject go)
	{
		// Existing components are reused rather than added twice. The fresh sharedMaterial is what
		// the tests keep as "look" and compare by reference to tell the normal material from the
		// hit material.
		var renderer = go.GetComponent<MeshRenderer>() ?? go.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = new Material();
		var marker = go.GetComponent<EnemyHitMarker>() ?? go.AddComponent<EnemyHitMarker>();
		marker.HitRenderers = new Renderer[] { renderer };
		marker.HitMaterial = new Material();
		return renderer;
	}

	/// <summary>A child of a prefab, its components added once it is in the prefab (so no Awake runs before the copy).</summary>
	static T Pool<T>(string name, Vector3 position, float yaw = 180) where T : Component
	{
		// Spawns at the given position turned about y only. The default yaw of 180 faces the copy
		// toward -z, back at the player near the origin, while yaw 0 faces it away along +z.
		return PoolManager.Pool(name, position, Quaternion.Euler(0, yaw, 0)).GetComponent<T>();
	}

	/// <summary>The player shoots the point with the assault rifle; the last shot lands in the last frame stepped.</summary>
	void Fire(Vector3 at, int shots = 1)
	{
		// Each shot first waits 0.2 s, so n shots take at least 0.2·n seconds. It then holds the
		// button for exactly one step and releases it, which makes every iteration a separate
		// click.
		for (int i = 0; i < shots; i++)
		{
			Wait(0.2f);
			Player.Camera.Aim.position = at;
			Host.SetMouseButton(0, true);
			Host.Step();
			Host.SetMouseButton(0, false);
		}
	}

	/// <summary>A bullet prefab, pushed forward without gravity.</summary>
	static T Bullet<T>(string name) where T : PhysicsBullet
	{
		// With no gravity and a speed of 1000, the bullet flies in a straight line and reaches
		// targets a few units away within a step or two.
		var bullet = Prefab<T>(name, typeof(Rigidbody), typeof(SphereCollider), typeof(MeshRenderer));
		bullet.GetComponent<Rigidbody>().useGravity = false;
		bullet.GetComponent<SphereCollider>().radius = 0.2f;
		bullet.Speed = 1000;
		bullet.ExplosionPrefabName = "Hit";
		return bullet;
	}

	/// <summary>A hit of the given source, as a shot or explosion hands it to a handler.</summary>
	static bool Hit(IHitHandler handler, HitSourceType type, int amount)
	{
		// The hit index is 0 and all three vectors are zero, so only the source type and amount
		// vary. The handler's bool is returned unchanged, and the tests assert it directly.
		return handler.ApplyHit(0, type, Vector3.zero, Vector3.zero, Vector3.zero, amount);
	}

	static int Active(string name)
	{
		// Counts the PoolItems that FindObjectsOfType returns whose name equals the pooled name,
		// so a pooled explosion or bullet counts only while it is in the scene.
		return Object.FindObjectsOfType<PoolItem>().Count(item => item.name == name);
	}

	/// <summary>How often the SoundManager played the named sound.</summary>
	static int Played(string name)
	{
		// Sums plays over every source with that clip, because the same sound may play through
		// more than one AudioSource.
		return Object.FindObjectsOfType<AudioSource>().Where(a => a.clip != null && a.clip.name == name).Sum(a => a.plays);
	}

	[Fact]
	public void Enemy01ZapsThePlayerInSightAndPlayerShotsMarkAndKillIt()
	{
		var drone = Prefab<Enemy01>("Drone", typeof(AudioSource), typeof(MovementMotor));
		drone.motor = drone.GetComponent<MovementMotor>();
		drone.motor.speed = 1;
		// The arc sits 0.8 units in front of the drone; the test later asserts that it is enabled
		// once the drone has zapped the player.
		drone.electricArc = Child(drone.gameObject, "Arc", new Vector3(0, 0, 0.8f), typeof(LineRenderer)).GetComponent<LineRenderer>();
		drone.electricArc.sharedMaterial = new Material();
		drone.zapSound = Host.Clip("zap", 0.3f);
		drone.HitPrefabName = drone.LazerHitPrefabName = "Hit";
		drone.ExplosionPrefabName = "Explosion-01";
		drone.BaseHealth = 3;
		// The hull child gives player shots a collider on an object that carries EnemyHitHandler,
		// separate from the root's own components.
		Child(drone.gameObject, "Hull", Vector3.zero, typeof(SphereCollider), typeof(EnemyHitHandler));
		var look = Marked(drone.gameObject).sharedMaterial;
		Start();

		// The wall at z = 2 stands between the drone and the player and blocks its sight until the
		// wall's component is disabled.
		var wall = Box("Wall", new Vector3(0, 1, 2), new Vector3(4, 4, 0.2f));
		// It spawns facing away, chases the player at its speed and turns to face him, so it can zap him.
		drone = Pool<Enemy01>("Drone", new Vector3(0, 1, 8), yaw: 0);
		int destroyed = 0, deaths = 0;
		drone.Destroyed += e => destroyed++;
		EventBus.Subscribe("enemy.death", e => deaths++);
		// The drone spawns 8 units from the player and moves at speed 1, so after 2 s about 6
		// units of level distance remain.
		Wait(2);
		Assert.Equal(Player.transform.position, drone.motor.movementTarget);
		Vector3 to_player = Player.transform.position - drone.transform.position;
		Func<float> level = () => new Vector3(to_player.x, 0, to_player.z).magnitude;
		Assert.InRange(level(), 5.95f, 6.05f);
		Assert.InRange(Vector3.Dot(drone.transform.forward, to_player.normalized), 0.999f, 1.001f);
		Assert.Equal(10, health);

		// It flies level, at its own height, and stops 3 units short of him, still facing him; he stays on the floor.
		Wait(3.5f);
		to_player = Player.transform.position - drone.transform.position;
		Assert.Equal(1, drone.transform.position.y, 3);
		Assert.InRange(level(), 2.99f, 3.01f);
		Assert.InRange(Vector3.Dot(drone.transform.forward, to_player.normalized), 0.999f, 1.001f);
		Assert.Equal(0, Player.transform.position.y, 3);

		wall.enabled = false;
		// The first zap lands between 0.9 s and 1.2 s after sight opens. It costs 1 health and
		// plays the zap clip once through the drone's AudioSource.
		Wait(0.9f);
		Assert.Equal(10, health);
		Wait(0.3f);
		Assert.Equal(9, health);
		Assert.True(drone.electricArc.enabled);
		Assert.Equal(1, drone.GetComponent<AudioSource>().plays);

		// One shot takes health from 3 to 2 and swaps in the hit material, which the asserts show
		// is back to look 0.2 s later.
		Fire(drone.transform.position);
		Assert.Equal(2, drone.Health);
		Assert.NotSame(look, drone.GetComponent<MeshRenderer>().sharedMaterial);
		Wait(0.2f);
		Assert.Same(look, drone.GetComponent<MeshRenderer>().sharedMaterial);
		// Two more shots bring health to 0. The drone deactivates, spawns one Explosion-01, and
		// raises both its Destroyed event and one enemy.death event.
		Fire(drone.transform.position, 2);
		Assert.Equal(0, drone.Health);
		Assert.False(drone.gameObject.activeSelf);
		Assert.Equal(1, Active("Explosion-01"));
		Assert.Equal((1, 1), (destroyed, deaths));
		Assert.NotSame(look, drone.GetComponent<MeshRenderer>().sharedMaterial);

		// Reused, it starts clean: original look, full health, and no subscriber of its last life.
		Assert.Same(drone, Pool<Enemy01>("Drone", new Vector3(0, 1, 30)));
		Assert.Same(look, drone.GetComponent<MeshRenderer>().sharedMaterial);
		Assert.Equal(3, drone.Health);
		Fire(drone.transform.position, 3);
		Assert.Equal((1, 2), (destroyed, deaths));
	}

	[Fact]
	public void Enemy02OpensInRangeTakesDamageOnlyOpenAndItsShieldFliesOffAndComesBack()
	{
		var spinner = Prefab<Enemy02>("Spinner", typeof(Rigidbody), typeof(SphereCollider), typeof(AudioSource));
		spinner.GetComponent<Rigidbody>().useGravity = false;
		// With MoveSpeed 0 the spinner only moves where the test places it, which leaves distance
		// to the player as the only thing that opens or closes it.
		spinner.MoveSpeed = 0;
		spinner.RotationSpeed = 90;
		spinner.ActivationDistance = 6;
		spinner.LaserDistance = 5;
		spinner.OpenScale = 0.5f;
		spinner.BaseHealth = 3;
		spinner.HitPrefabName = "Hit";
		spinner.ExplosionPrefabName = "Explosion-01";
		spinner.ExplosionPos = spinner.transform;
		spinner.ShieldHits = spinner.DamageHits = new[] { Host.Clip("clang", 0.1f) };
		spinner.Shields = new[] { Child(spinner.gameObject, "Shield", Vector3.up, typeof(BoxCollider), typeof(Enemy02Shield)).GetComponent<Enemy02Shield>() };
		spinner.Lasers = Enumerable.Range(0, 4).Select(i =>
		{
			var laser = Child(spinner.gameObject, "Laser", Quaternion.Euler(0, 90 * i, 0) * new Vector3(0, 0, 0.8f), typeof(LineRenderer)).transform;
			laser.localRotation = Quaternion.Euler(0, 90 * i, 0);
			var line = laser.GetComponent<LineRenderer>();
			line.enabled = false;
			return line;
		}).ToArray();
		Marked(spinner.gameObject);
		Start();

		// In range at once: open, its lasers passing above the player; out of range, closed and hits only clang.
		spinner = Pool<Enemy02>("Spinner", new Vector3(0, 4, 3));
		var shield = spinner.Shields[0].transform;
		var audio = spinner.GetComponent<AudioSource>();
		Fire(spinner.transform.position);
		Assert.True(spinner.Lasers[0].enabled);
		Assert.Equal(-0.5f, shield.localPosition.x, 3);
		// An open spinner loses 1 health to a shot and plays the clang once.
		Assert.Equal((2f, 1), (spinner.Health, audio.plays));
		// At z = 12 it is out of range and closes. The next shot only clangs (plays 2) and leaves
		// health at 2, and the shield returns to its local position of up.
		spinner.transform.position = new Vector3(0, 4, 12);
		Fire(spinner.transform.position);
		Assert.Equal((2f, 2), (spinner.Health, audio.plays));
		Assert.False(spinner.Lasers[0].enabled);
		Assert.Equal(Vector3.up, shield.localPosition);

		spinner.transform.position = new Vector3(0, 4, 3);
		Host.Step();
		// An explosion of amount 5 takes health only from 2 to 1. The step beforehand lets the
		// spinner reopen back at z = 3.
		Hit(spinner, HitSourceType.Explosion, 5);
		Assert.Equal(1f, spinner.Health);
		// The killing shot deactivates it. Its shield is detached from the spinner's transform and
		// flies more than 2 units away within 0.5 s.
		Fire(spinner.transform.position);
		Assert.False(spinner.gameObject.activeSelf);
		Assert.Equal(1, Active("Explosion-01"));
		Assert.NotSame(spinner.transform, shield.parent);
		Wait(0.5f);
		Assert.True(Vector3.Distance(shield.position, spinner.transform.position) > 2);

		// The shield's Rigidbody is put to sleep before reuse. After reuse the shield is a child
		// of the spinner again, and two steps later its Rigidbody is gone and it rests at up.
		shield.GetComponent<Rigidbody>().Sleep();
		Assert.Same(spinner, Pool<Enemy02>("Spinner", new Vector3(0, 4, 12)));
		Assert.Same(spinner.transform, shield.parent);
		Host.Step(2);
		Assert.Null(shield.GetComponent<Rigidbody>());
		Assert.Equal(Vector3.up, shield.localPosition);
		Assert.False(spinner.Lasers[0].enabled);
		// Closed out of range, its switched-off lasers sweep across the player and do no harm.
		spinner.transform.position = new Vector3(0, 1, 6.2f);
		Wait(1);
		Assert.False(spinner.Lasers[0].enabled);
		Assert.Equal(10, health);
		// Moved to z = 3 at the player's height, it opens within two steps, and its lasers take
		// all 10 health.
		spinner.transform.position = new Vector3(0, 1, 3);
		Host.Step(2);
		Assert.Equal(-0.5f, shield.localPosition.x, 3);
		Assert.Equal(0, health);
	}

	[Fact]
	public void Enemy03KeepsItsBandStrafesAndFiresBurstsThenReloads()
	{
		var ship = Prefab<Enemy03>("Gunship", typeof(Rigidbody), typeof(SphereCollider), typeof(AudioSource));
		var body = ship.GetComponent<Rigidbody>();
		body.useGravity = false;
		body.drag = 5;
		ship.MoveSpeed = 30;
		// With RotateSpeed 0 the gunship keeps facing +z, away from the player, so the first phase
		// checks movement alone.
		ship.RotateSpeed = 0;
		ship.ShootInterval = 0.3f;
		ship.ReloadTimeout = 1;
		ship.BaseHealth = 3;
		ship.HitPrefabName = "Hit";
		ship.ExplosionPrefabNames = new[] { "Explosion-01" };
		ship.ShootAudioSource = ship.GetComponent<AudioSource>();
		ship.RotationPivot = Child(ship.gameObject, "Pivot", Vector3.zero).transform;
		ship.Lazers = new[] { -0.3f, 0, 0.3f }.Select(x => Child(ship.RotationPivot.gameObject, "Lazer", new Vector3(x, 0, 1.3f), typeof(LineRenderer)).GetComponent<LineRenderer>()).ToArray();
		Child(ship.gameObject, "Hull", Vector3.zero, typeof(SphereCollider), typeof(Enemy03HitHandler)).GetComponent<SphereCollider>().radius = 1;
		var look = Marked(ship.gameObject).sharedMaterial;
		Start();

		// Facing away and not turning, it only moves: in, then within the band along its side, turning back at a near wall on
		// its right but not at a far one on its left.
		Box("Wall", new Vector3(3, 1, 10), new Vector3(1, 4, 4));
		Box("Far", new Vector3(-30, 1, 0), new Vector3(1, 4, 100));
		ship = Pool<Enemy03>("Gunship", new Vector3(0, 1, 20), yaw: 0);
		Wait(3.5f);
		Assert.InRange(Vector3.Distance(ship.transform.position, Player.transform.position), 5, 11);
		Assert.True(ship.transform.position.x < -2);
		Assert.Equal((10, 0), (health, ship.ShootAudioSource.plays));

		// Once it can turn, it aims: five shots land in 2.2 s with ShootInterval 0.3. No hit
		// follows in the next 0.7 s, and one more lands within 0.4 s after that, consistent with
		// ReloadTimeout 1.
		ship.RotateSpeed = 3600;
		Wait(2.2f);
		Assert.Equal((5, 5), (health, ship.ShootAudioSource.plays));
		Wait(0.7f);
		Assert.Equal(5, health);
		Wait(0.4f);
		Assert.Equal(4, health);

		Fire(ship.transform.position);
		Assert.Equal(2f, ship.Health);
		Assert.NotSame(look, ship.GetComponent<MeshRenderer>().sharedMaterial);
		var hull = ship.GetComponentsInChildren<Enemy03HitHandler>().Single();
		// An explosion of 3 through the hull takes only 1 health and returns false, because the
		// gunship survives.
		Assert.False(Hit(hull, HitSourceType.Explosion, 3));
		Assert.Equal(1f, ship.Health);
		Fire(ship.transform.position);
		Assert.False(ship.gameObject.activeSelf);
		// On death the root collider is disabled along with the object itself.
		Assert.False(ship.GetComponent<Collider>().enabled);
		Assert.Equal(1, Active("Explosion-01"));
	}

	[Fact]
	public void Enemy05HoversKeepsItsDistanceAndItsBulletsHitThePlayer()
	{
		var hover = Prefab<Enemy05>("enemy-05", typeof(Rigidbody), typeof(SphereCollider));
		hover.GetComponent<Rigidbody>().drag = 1;
		hover.MovementSettings.Distance = 3;
		hover.MovementSettings.Power = 10;
		hover.MoveSpeed = 10;
		hover.RotateSpeed = 3600;
		hover.ShootInterval = 1;
		hover.RotationPivot = Child(hover.gameObject, "Pivot", Vector3.zero).transform;
		Marked(hover.gameObject);
		// Every landed bullet leaves one enemy-05-explosion, so the count of those explosions also
		// counts the shots fired.
		Bullet<Enemy05Bullet>("enemy-05-bullet").ExplosionPrefabName = "enemy-05-explosion";
		Pooled("enemy-05-explosion");
		Start();

		hover = Pool<Enemy05>("enemy-05", new Vector3(0, 3, 20));
		Wait(1.5f);
		// The first shot and hit come within 1.5 s. Over the next 3.5 s at ShootInterval 1, four
		// more land, and all five explosions are still active at the end.
		Assert.Equal((9, 1), (health, Active("enemy-05-explosion")));
		for (int i = 0; i < 35; i++)
		{
			Wait(0.1f);
			// Sampled every 0.1 s, the hover height stays within 1.5 to 3.5 of its spawn height of
			// 3.
			Assert.InRange(hover.transform.position.y, 1.5f, 3.5f);
		}
		Assert.InRange(Vector3.Distance(hover.transform.position, Player.transform.position), 4.5f, 10);
		Assert.Equal((5, 5), (health, Active("enemy-05-explosion")));
	}

	[Fact]
	public void Enemy06MovesToItsTargetFacingIt()
	{
		var mover = Prefab<Enemy06>("Enemy06", typeof(Rigidbody));
		mover.GetComponent<Rigidbody>().isKinematic = true;
		mover.MoveSpeed = 5;
		mover.RotateSpeed = 360;
		Start();

		// It spawns facing +z, with its target 10 units along +x at the same height.
		mover = Pool<Enemy06>("Enemy06", new Vector3(0, 1, 10), yaw: 0);
		mover.MoveTarget = new GameObject("Target").transform;
		mover.MoveTarget.position = new Vector3(10, 1, 10);
		Wait(1);
		// At speed 5 it covers 5 of the 10 units in 1 s. RotateSpeed 360 has already turned it to
		// yaw 90, facing +x.
		Assert.Equal(5, mover.transform.position.x, 1);
		Assert.Equal(90, mover.transform.eulerAngles.y, 1);
		Wait(1.5f);
		// The 10 units need 2 s at speed 5, so 2.5 s in total leaves it within 0.1 of the target.
		Assert.InRange(Vector3.Distance(mover.transform.position, mover.MoveTarget.position), 0, 0.1f);
	}

	[Fact]
	public void Enemy07TurnsToThePlayerFiresItsBulletAndDiesOfHitsOnItsHull()
	{
		var turret = Prefab<Enemy07>("Enemy07");
		// The hull sits under the pivot, so the hull turns with the pivot that the turret rotates.
		turret.RotationPivot = Child(turret.gameObject, "Pivot", Vector3.up).transform;
		Child(turret.RotationPivot.gameObject, "Hull", Vector3.zero, typeof(BoxCollider), typeof(Enemy07HitHandler));
		turret.RotateSpeed = 3600;
		turret.ShootInterval = 2;
		turret.BulletPrefabName = "Enemy07Bullet";
		turret.BaseHealth = 2;
		var look = Marked(turret.gameObject).sharedMaterial;
		Bullet<Enemy07Bullet>("Enemy07Bullet");
		Pooled("Enemy07Destroy");
		Start();

		turret = Pool<Enemy07>("Enemy07", new Vector3(0, 0, 10), yaw: 0);
		// With ShootInterval 2, no bullet exists at 1.9 s, yet the pivot has already turned to yaw
		// 180, toward the player.
		Wait(1.9f);
		Assert.Equal(0, Active("Enemy07Bullet"));
		Assert.Equal(180, turret.RotationPivot.eulerAngles.y, 1);
		Wait(1.1f);
		// The first bullet is fired after 2 s and has hit the player by 3 s.
		Assert.Equal(9, health);

		// Shots aim at the pivot, where the hull collider is. BaseHealth 2 means two shots kill
		// the turret and spawn one Enemy07Destroy.
		Fire(turret.RotationPivot.position);
		Assert.Equal(1f, turret.Health);
		Assert.NotSame(look, turret.GetComponent<MeshRenderer>().sharedMaterial);
		Fire(turret.RotationPivot.position);
		Assert.False(turret.gameObject.activeSelf);
		Assert.Equal(1, Active("Enemy07Destroy"));
	}

	[Fact]
	public void Enemy08DriftsToOpenSpaceFiresAttackingBulletsAndOnlyItsBodyTakesHits()
	{
		var drifter = Prefab<Enemy08>("Enemy08", typeof(Rigidbody));
		drifter.GetComponent<Rigidbody>().useGravity = false;
		drifter.MoveSpeed = 5;
		drifter.ShootInterval = 1;
		drifter.BaseHealth = 2;
		drifter.BulletSpawnPoint = Child(drifter.gameObject, "Muzzle", new Vector3(0, 0, 1.2f)).transform;
		drifter.ShootParticles = Child(drifter.gameObject, "Flash", Vector3.zero, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		// Only the Body child carries the marker and the hit material, so the material swap is
		// checked on that child.
		var look = Marked(Child(drifter.gameObject, "Body", Vector3.zero, typeof(SphereCollider), typeof(Enemy08Body))).sharedMaterial;
		Child(drifter.gameObject, "Shield", new Vector3(0, 1.5f, 0), typeof(BoxCollider), typeof(Enemy08Shield)).GetComponent<Enemy08Shield>().ShieldHits = new[] { "ShieldHit" };
		var bullet = Bullet<Enemy08Bullet>("Enemy08Bullet");
		// Each bullet launches at 100 and then, after AttackDelay 0.5 s, switches to an
		// Enemy08BulletAttack moving at 1000.
		bullet.LaunchSpeed = 100;
		bullet.AttackSpeed = 1000;
		bullet.AttackDelay = 0.5f;
		Pooled("Enemy08BulletAttack");
		Pooled("Explosion2");
		Sound("Gun05");
		Sound("ShieldHit");
		Start();

		// Open space on every side but +x, the first it would take.
		Box("Wall", new Vector3(3, 2, 30), new Vector3(1, 4, 10));
		drifter = Pool<Enemy08>("Enemy08", new Vector3(0, 2, 30));
		// At 1.3 s one launched bullet and no attack bullet exist. The Gun05 sound has played once
		// and the flash particles are playing.
		Wait(1.3f);
		Assert.Equal((1, 0), (Active("Enemy08Bullet"), Active("Enemy08BulletAttack")));
		Assert.Equal(1, Played("Gun05"));
		Assert.True(drifter.ShootParticles.playing);
		Wait(0.5f);
		Assert.Equal(1, Active("Enemy08BulletAttack"));
		// The attack bullet hits the player (health 9) within 1.4 s. By then the drifter has moved
		// beyond x = -15, away from the wall at x = 3.
		Wait(1.4f);
		Assert.Equal(9, health);
		Assert.True(drifter.transform.position.x < -15);

		var body = drifter.GetComponentInChildren<Enemy08Body>();
		// A body hit that leaves the drifter alive returns false and takes health from 2 to 1.
		Assert.False(Hit(body, HitSourceType.PlayerShoot, 1));
		Assert.Equal(1f, drifter.Health);
		Assert.NotSame(look, body.GetComponent<MeshRenderer>().sharedMaterial);
		// A shield hit does no damage and returns false; it only plays ShieldHit.
		Assert.False(Hit(drifter.GetComponentInChildren<Enemy08Shield>(), HitSourceType.PlayerShoot, 1));
		Assert.Equal((1f, 1), (drifter.Health, Played("ShieldHit")));
		// The killing body hit returns true, and the log line records that result.
		Assert.True(Hit(body, HitSourceType.PlayerShoot, 1));
		Assert.Contains("ApplyHit: True | 1 | 0", Log);
		Assert.False(drifter.gameObject.activeSelf);
		Assert.Equal(1, Active("Explosion2"));
	}

	[Fact]
	public void Enemy10RamsThePlayerWhenSlowForFourWithSparks()
	{
		var roller = Prefab<Enemy10>("Enemy10", typeof(Rigidbody), typeof(SphereCollider), typeof(AudioSource));
		roller.AttackForce = 1000;
		roller.Trails = Child(roller.gameObject, "Trails", Vector3.zero).transform;
		// Each pooled roller keeps this tag; the assertions below rely on the rollers recognising
		// each other, since only one of the touching pair sparks.
		Host.SetTag(roller.gameObject, "Enemy10");
		Marked(roller.gameObject);
		Pooled("Enemy10Hit");
		Start();

		// Each touches the floor; of the two touching rollers only one sparks.
		roller = Pool<Enemy10>("Enemy10", new Vector3(0, 0.5f, 10));
		Pool<Enemy10>("Enemy10", new Vector3(20, 0.5f, 30));
		Pool<Enemy10>("Enemy10", new Vector3(21, 0.5f, 30));
		Wait(0.9f);
		// The roller spawned at rest on the floor stays exactly where it was after 0.9 s.
		Assert.Equal(new Vector3(0, 0.5f, 10), roller.transform.position);
		// Three floor contacts plus one spark from the touching pair give 4 Enemy10Hit.
		Assert.Equal(4, Active("Enemy10Hit"));
		Wait(0.7f);
		// Within the next 0.7 s the rollers take 4 health. Two more steps add a fifth Enemy10Hit.
		Assert.Equal(6, health);
		Host.Step(2);
		Assert.Equal(5, Active("Enemy10Hit"));
	}

	static Missile MissilePrefab()
	{
		var missile = Prefab<Missile>("Missile01", typeof(Rigidbody), typeof(SphereCollider), typeof(MissileHitHandler));
		missile.GetComponent<Rigidbody>().useGravity = false;
		missile.GetComponent<SphereCollider>().radius = 0.3f;
		missile.MoveSpeed = 10;
		missile.RotateSpeed = 180;
		// The explosion comes from Host.Prefab rather than the pool, so Booms finds its copies by
		// their "(Clone)" name.
		missile.ExplosionPrefab = Host.Prefab("Boom");
		return missile;
	}

	static Transform[] Booms()
	{
		return Object.FindObjectsOfType<Transform>().Where(t => t.name == "Boom(Clone)").ToArray();
	}

	[Fact]
	public void AMissileHomesOnThePlayerAndExplodesOnCollisionOrOnAPlayerShot()
	{
		MissilePrefab();
		Start();

		var missile = Pool<Missile>("Missile01", new Vector3(0, 5, 20), yaw: 0);
		Wait(1.2f);
		// After 1.2 s the missile points within 5 degrees of a point 1.6 up at the origin, the
		// player's height in this test.
		Assert.InRange(Vector3.Angle(missile.transform.forward, Vector3.up * 1.6f - missile.transform.position), 0, 5);
		// The missile object is gone within 5 s, leaving one Boom within 1.5 units of a point 1
		// above the player. That Boom disappears within 1.3 s.
		StepUntil(() => missile == null, 5);
		Assert.InRange(Vector3.Distance(Booms().Single().position, Player.transform.position + Vector3.up), 0, 1.5f);
		Wait(1.3f);
		Assert.Empty(Booms());

		missile = Pool<Missile>("Missile01", new Vector3(0, 1.6f, 6));
		missile.MoveSpeed = 0;
		Wait(0.5f);
		var handler = missile.GetComponent<MissileHitHandler>();
		// With MoveSpeed 0 the missile stays put. An explosion hit through its handler returns
		// false and, as the next lines show, leaves it intact.
		Assert.False(Hit(handler, HitSourceType.Explosion, 5));
		// A player shot disables the handler and spawns one Boom at once, but the missile object
		// is gone only after the next step.
		Fire(missile.transform.position);
		Assert.False(handler.enabled);
		Assert.Single(Booms());
		Host.Step();
		Assert.True(missile == null);
	}

	[Fact]
	public void MissileStation01LaunchesInTurnAndDiesWhenAllItsPipesAreShot()
	{
		var station = Prefab<MissileStation01>("Station");
		station.Head = Child(station.gameObject, "Head", new Vector3(0, 3, 0), typeof(Rigidbody), typeof(BoxCollider)).transform;
		// Four pipes stand at the corners (±0.6, ±0.6). Each has a launch point 1 unit above it,
		// pitched -45 degrees.
		station.Pipes = new[] { -0.6f, 0.6f }.SelectMany(x => new[] { -0.6f, 0.6f }.Select(z =>
		{
			var pipe = Child(station.gameObject, "Pipe", new Vector3(x, 1.5f, z), typeof(BoxCollider), typeof(MissileStation01Pipe));
			pipe.GetComponent<BoxCollider>().size = new Vector3(0.4f, 1, 0.4f);
			Marked(pipe);
			return pipe.GetComponent<MissileStation01Pipe>();
		})).ToArray();
		station.LaunchPoints = station.Pipes.Select(p =>
		{
			var point = Child(p.gameObject, "Launch", new Vector3(0, 1, 0)).transform;
			point.localRotation = Quaternion.Euler(-45, 0, 0);
			return point;
		}).ToArray();
		station.ShootInterval = 0.5f;
		station.ShootSpeed = 2;
		station.ShootAmplitude = 0.3f;
		station.ReloadInterval = 0.2f;
		station.ReloadSpeed = 4;
		station.ReloadAmplitude = 0.2f;
		MissilePrefab();
		Start();

		station = Pool<MissileStation01>("Station", new Vector3(0, 0, 20));
		int destroyed = 0;
		station.Destroyed += e => destroyed++;
		// After 0.9 s one missile is out and LaunchPointIndex has moved to 1. The head has dipped
		// below its rest height of 3 by more than 0.1, consistent with ShootAmplitude 0.3.
		Wait(0.9f);
		Assert.Equal(1, Get<int>(station, "LaunchPointIndex"));
		Assert.Single(Object.FindObjectsOfType<Missile>());
		Assert.True(station.Head.localPosition.y < 2.9f);
		Wait(2.2f);
		Assert.Equal(2, Get<int>(station, "LaunchPointIndex"));

		// The pipe with the lowest z is the one nearest the player, who stands toward -z.
		var pipe = station.Pipes.OrderBy(p => p.transform.position.z).First();
		var look = pipe.GetComponent<MeshRenderer>().sharedMaterial;
		// Pipes start at health 5. One shot leaves 4, and four more deactivate the pipe and spawn
		// one Explosion-01.
		Fire(pipe.transform.position);
		Assert.Equal(4, pipe.Health);
		Assert.NotSame(look, pipe.GetComponent<MeshRenderer>().sharedMaterial);
		Fire(pipe.transform.position, 4);
		Assert.False(pipe.gameObject.activeSelf);
		Assert.Equal(1, Active("Explosion-01"));
		// An explosion hit on a pipe returns false.
		Assert.False(Hit(station.Pipes.Last(), HitSourceType.Explosion, 5));

		// The same station again from the pool: every pipe back, and all of them to shoot again.
		for (int life = 0; life < 2; life++)
		{
			// Five hits of 1 finish each pipe still enabled. After the last pipe, the head has
			// gravity on and is not kinematic, and the station deactivates.
			foreach (var p in station.Pipes.Where(p => p.enabled))
			{
				for (int i = 0; i < 5; i++) Hit(p, HitSourceType.PlayerShoot, 1);
			}
			var head = station.Head.GetComponent<Rigidbody>();
			Assert.True(head.useGravity && !head.isKinematic);
			Assert.False(station.gameObject.activeSelf);
			Assert.Equal(life + 1, destroyed);
			// Reuse returns the same station with every pipe active at health 5. Destroyed must be
			// subscribed again each life, as the handlers of the earlier life are no longer
			// called.
			Assert.Same(station, Pool<MissileStation01>("Station", new Vector3(0, 0, 20)));
			Assert.True(station.Pipes.All(p => p.gameObject.activeSelf && p.Health == 5));
			station.Destroyed += e => destroyed++;
		}
	}

	[Fact]
	public void AnExplosionHitsEveryHandlerInRadiusAndSightByDistanceAndExplosion2Grows()
	{
		var blast = Prefab<Explosion>("Blast");
		blast.Damage = 10;
		blast.SoundName = "Bang";
		Sound("Bang");
		var wave = Prefab<Explosion2>("Wave", typeof(MeshRenderer));
		wave.Radius = 0;
		wave.Scale = 4;
		wave.Timeout = 2;
		Start();

		Target At(float x, float z)
		{
			return Box("Target", new Vector3(x, 1, z), Vector3.one * 0.5f).gameObject.AddComponent<Target>();
		}
		// At 2 and 4 units: 10/2 and 10/4 (whole); behind cover, and past the radius: nothing.
		var targets = new[] { At(52, 50), At(50, 54), At(47, 50), At(50, 56) };
		Box("Cover", new Vector3(48.5f, 1, 50), new Vector3(0.2f, 2, 2));
		// The hits are applied during the Pool call itself; no step or wait comes between spawning
		// and the asserts.
		PoolManager.Pool("Blast", new Vector3(50, 1, 50), Quaternion.identity);
		Assert.Equal(new[] { 5, 2, 0, 0 }, targets.Select(t => t.Hits.Where(h => h.Type == HitSourceType.Explosion).Sum(h => h.Amount)));
		Assert.Equal(1, Played("Bang"));

		wave = Pool<Explosion2>("Wave", new Vector3(50, 1, 70));
		// With Scale 4 and Timeout 2, the wave is at about half its scale and _Level 0.5 after 0.5
		// s. It is near full scale by 1.5 s and inactive by 2.1 s.
		Wait(0.5f);
		Assert.InRange(wave.transform.localScale.x, 1.9f, 2.1f);
		Assert.InRange(wave.GetComponent<MeshRenderer>().material.floats["_Level"], 0.45f, 0.55f);
		Wait(1);
		Assert.InRange(wave.transform.localScale.x, 3.8f, 4);
		Wait(0.6f);
		Assert.False(wave.gameObject.activeSelf);
	}

	[Fact]
	public void ExplosionManager1SpawnsByNameNoFasterThanItsInterval()
	{
		Start(s => new GameObject("Explosions").AddComponent<ExplosionManager1>().Prefabs = new[] { Host.Prefab("Flash") });
		int Flashes()
		{
			return Object.FindObjectsOfType<Transform>().Count(t => t.name == "Flash(Clone)");
		}
		Wait(0.5f);
		// Three calls in one frame give one flash. A second flash appears between 3 and 7 steps
		// later and a third within 5 more, so none of the requests is lost; they are only spread
		// out.
		for (int i = 0; i < 3; i++) ExplosionManager1.Explode("Flash", Vector3.zero, Quaternion.identity);
		Assert.Equal(1, Flashes());
		Host.Step(3);
		Assert.Equal(1, Flashes());
		Host.Step(4);
		Assert.Equal(2, Flashes());
		Host.Step(5);
		Assert.Equal(3, Flashes());
	}
}
