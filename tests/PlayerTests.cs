using System;
using System.Linq;
using Oblerio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The player in a mission (shared/jobs.md sections 3.0 and 4).</summary>
public class PlayerTests : MissionWorld
{
	[Fact]
	public void TheBodySpawnsWithTheSessionsAmmoAndEveryListenerHearsOfIt()
	{
		LocalPlayer early = null, late = null;
		Mission<SP01GameSession>(session =>
		{
			session.AmmoCount = 25;
			PlayerBodySpawn.OnLocalPlayerSpawn(p => early = p);
		});
		PlayerBodySpawn.OnLocalPlayerSpawn(p => late = p);

		Assert.NotNull(Player);
		Assert.Same(Player, early);
		Assert.Same(Player, late);
		Assert.Same(Player, PlayerBodySpawn.Spawn());
		Assert.Single(Object.FindObjectsOfType<LocalPlayer>());
		Assert.Equal(25, Player.Shoot.AmmoCount);
		Assert.NotNull(Player.Camera);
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
		Assert.Null(Object.FindObjectOfType<CameraSpawn>().GetComponent<Camera>());

		Host.Reset();
		var rig = Host.Prefab("CardboardCamera", typeof(CardboardPlayerCamera), typeof(AlignCameraSettings));
		Child(rig, "Camera", Vector3.zero, typeof(Camera));
		Host.RegisterAsset("CardboardCamera", rig);
		Host.RegisterAsset("CardboardCameraManager", Host.Prefab("CardboardCameraManager", typeof(Cardboard)));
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
		Player.Camera.DisableInput();
		Player.Camera.Direction.rotation = Quaternion.Euler(0, 90, 0);
		Set(Player.Move, "RunSpeed", 2f);
		Host.Step(5);
		Assert.True(Player.Move.IsGrounded);

		Host.SetKey(KeyCode.W, true);
		Wait(1);
		var walked = Player.transform.position;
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
		Wait(0.5f);

		Host.SetKey(KeyCode.Space, true);
		Wait(0.2f);
		Assert.False(Player.Move.IsGrounded);
		Assert.True(Player.transform.position.y > 1);
		Wait(2);
		Assert.True(Player.Move.IsGrounded);
		Assert.InRange(Player.transform.position.y, -0.05f, 0.05f);
	}

	[Fact]
	public void MouseAndGamepadTurnTheCameraWithinItsLimits()
	{
		Mission<SP01GameSession>();
		var look = Player.Camera.GetComponent<MouseLook>();
		Host.Step(10);
		Host.SetAxis("Mouse X", 1);
		Host.SetAxis("Mouse Y", 3);
		Wait(1);
		Host.SetAxis("Mouse X", 0);
		Host.SetAxis("Mouse Y", 0);
		Host.Step(20);
		float yaw = Player.Camera.Direction.eulerAngles.y;
		Assert.InRange(yaw, 280, 310);
		Assert.Equal(270, Player.Camera.Direction.eulerAngles.x, 1);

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
		pad.YawTarget = pad.PitchTarget = yaw;
		pad.Sensitivity = 100;
		Host.Step();

		float Turn(float stick, float seconds)
		{
			float before = yaw.eulerAngles.y;
			Host.SetAxis("joystick 1 analog 2", stick);
			Wait(seconds);
			Host.SetAxis("joystick 1 analog 2", 0);
			Host.Step(2);
			return ((yaw.eulerAngles.y - before + 540) % 360) - 180;
		}

		Assert.Equal(30, Turn(0.3f, 1), 0);
		GamePadLook.ToggleSettings();
		Assert.Equal(GamePadLook.RotateMode.Constant, GamePadLook.GetSettings());
		Assert.Equal(0, Turn(0.3f, 1), 0);
		Assert.Equal(-50, Turn(-0.6f, 1), 0);
		GamePadLook.ToggleSettings();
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
}

/// <summary>A target that records the hits it takes.</summary>
public class Target : MonoBehaviour, IHitHandler
{
	public readonly System.Collections.Generic.List<(HitSourceType Type, int Amount)> Hits = new System.Collections.Generic.List<(HitSourceType, int)>();

	public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 point, int amount)
	{
		Hits.Add((source_type, amount));
		return false;
	}
}
