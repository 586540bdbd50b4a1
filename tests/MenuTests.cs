/*
 * Tests for the menus, the store and the settings screens, each built as a small scene in code and
 * driven as a player would drive it: the camera is aimed at a control, and Space acts as the
 * click. MenuScene registers a scene with services, the camera rig and a canvas; Menu also loads
 * it and runs Ready, which takes the camera away from the mouse so that Look can aim it. Button
 * builds a gaze control with the Image, collider and child texts the components expect, and Part
 * and Label read those children back by name. The store tests share the start, buy and purchase
 * fields, which StoreMenu must fill before Buy is used. Server-bound tests point ServerApi at a
 * LocalHttp and read the posted events back with Posted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InControl;
using Oblerio;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Menus, store and settings, driven by gaze and the host's input.</summary>
public class MenuTests : MissionWorld
{
	/// <summary>
	/// The camera is looked up on every access, so after a scene reload it returns the new rig and
	/// never a destroyed one.
	/// </summary>
	static PlayerCamera Cam { get { return Object.FindObjectOfType<PlayerCamera>(); } }

	/// <summary>Registers a menu scene: services, the camera rig, the gaze driver and a canvas 10 units ahead (scale 0.01).</summary>
	static void MenuScene(string name, Action<Transform> build, string api = null, Action<GameObject> rig = null)
	{
		// The rig callback runs on the camera object before the scene is registered, so anything
		// it adds is there in every load of this scene.
		var camera = CameraPrefab();
		rig?.Invoke(camera);
		Host.RegisterScene(name, () =>
		{
			Services();
			// Services() must run first, because the ServerApiSpawner found here is created by it;
			// changing the prefab's path makes the spawned ServerApi talk to the given URL.
			if (api != null) Object.FindObjectOfType<ServerApiSpawner>().Prefab.GetComponent<ServerApi>().ApiPath = api;
			Make<CameraSpawn>().Type = CameraSpawn.CameraType.Standart;
			Make<AlignMenuCamera>();
			// With the canvas at z 10 and a scale of 0.01, a button 300 canvas units to the right
			// sits 3 world units right of the centre and 10 ahead of the camera.
			var canvas = new GameObject("Canvas").transform;
			canvas.position = new Vector3(0, 0, 10);
			canvas.localScale = Vector3.one * 0.01f;
			build?.Invoke(canvas);
		});
	}

	static void Menu(Action<Transform> build = null, string api = null, string name = "Menu", Action<GameObject> rig = null)
	{
		MenuScene(name, build, api, rig);
		Host.LoadScene(name);
		Ready();
	}

	/// <summary>Lets the camera spawn and keeps the mouse off it, so that the test aims it.</summary>
	static void Ready() { Host.Step(2); Cam.DisableInput(); }

	/// <summary>A gaze button (Image, collider, child Texts) x canvas units right of the centre, under a scene or a prefab.</summary>
	static T Button<T>(Transform parent, string name, float x, params string[] texts) where T : MonoBehaviour
	{
		// SetParent with false keeps the local position and scale, so x stays in canvas units.
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, 0, 0);
		go.AddComponent<Image>();
		// At canvas scale 0.01 the 200 by 100 collider is 2 by 1 world units, large enough for the
		// gaze raycast to hit.
		go.AddComponent<BoxCollider>().size = new Vector3(200, 100, 10);
		foreach (var text in texts) Make<Text>(text, go.transform);
		// The behaviour is added last, so the Image, collider and named texts already exist when
		// it starts.
		return go.AddComponent<T>();
	}

	/// <summary>
	/// FindChild searches only direct children by name; a missing child makes the gameObject access
	/// throw.
	/// </summary>
	static GameObject Part(Component owner, string name) { return owner.transform.FindChild(name).gameObject; }

	static string Label(Component owner, string name) { return Part(owner, name).GetComponent<Text>().text; }

	static GameObject Page(Transform canvas, string name, bool active)
	{
		var page = Make<Transform>(name, canvas).gameObject;
		page.SetActive(active);
		return page;
	}

	/// <summary>Aims the camera at the target (or up, at nothing) and waits for the gaze's raycast.</summary>
	static void Look(Component target)
	{
		// Euler(-90, 0, 0) points the camera straight up, away from the canvas, which clears the
		// focus; otherwise the camera turns from its Direction point towards the target.
		Cam.Direction.rotation = target == null ? Quaternion.Euler(-90, 0, 0) : Quaternion.LookRotation(target.transform.position - Cam.Direction.position);
		Wait(0.2f);
	}

	/// <summary>
	/// The camera stays aimed after the click, so a later Space acts on the same control again.
	/// </summary>
	static void Click(Component target) { Look(target); Press(KeyCode.Space); }

	/// <summary>
	/// Every AudioSource in the scene is checked, so the sound counts wherever it was spawned.
	/// </summary>
	static bool Playing(string clip) { return Object.FindObjectsOfType<AudioSource>().Any(s => s.clip.name == clip && s.isPlaying); }

	/// <summary>The data of the first request posted to the path (whose event, if given, matches), once it came.</summary>
	static JSONNode Posted(LocalHttp http, string path, string name = null)
	{
		// Each body is decoded as form data, and its "data" field is parsed as JSON; the
		// assignment inside the lambda keeps the match so that StepUntil can stop once it is not
		// null.
		JSONNode found = null;
		StepUntil(() => (found = http.Requests.Where(r => r.Path == path)
			.Select(r => JSON.Parse(System.Web.HttpUtility.ParseQueryString(r.Body)["data"]))
			.FirstOrDefault(data => name == null || data["event"].Value == name)) != null);
		return found;
	}

	[Fact]
	public void TheGazeFocusesTheButtonLookedAtAndClickSwapsItsPages()
	{
		Sound("Click_Electronic_10");
		SwitchMenuButton next = null;
		GameObject first = null, second = null;
		Menu(c =>
		{
			first = Page(c, "First", true);
			second = Page(c, "Second", false);
			next = Button<SwitchMenuButton>(first.transform, "Next", 300);
			next.OpenMenu = second;
			next.CloseMenu = first;
		});
		var image = next.GetComponent<Image>();
		// An unfocused button starts grey.
		Assert.Equal(Color.grey, image.color);

		// Once the button has been looked at for 0.7 s in all, its colour is near white and it has
		// come forward 1.4 to 1.5 world units, while the camera has moved to between 0.1 and 5
		// units along z.
		Look(next);
		Wait(0.5f);
		Assert.InRange(image.color.r, 0.95f, 1);
		Assert.InRange(next.transform.localPosition.z, -150, -140);
		Assert.InRange(Cam.Position.position.z, 0.1f, 5);

		// Looking away brings the colour back to about half brightness and the button back close
		// to the canvas.
		Look(null);
		Wait(0.5f);
		Assert.InRange(image.color.r, 0.5f, 0.55f);
		Assert.InRange(next.transform.localPosition.z, -6, 0);
		// Space with nothing focused only logs, so the first page stays open.
		Press(KeyCode.Space);
		Assert.Contains("[AlignMenuCamera] active_button == null", Log);
		Assert.True(first.activeSelf);

		// The click closes the first page, opens the second and plays the click sound.
		Click(next);
		Assert.Equal((false, true, true), (first.activeSelf, second.activeSelf, Playing("Click_Electronic_10")));
	}

	[Fact]
	public void EscapeGoesBackComingSoonShowsWhileFocusedAndCloseGameLoadsOnce()
	{
		Sound("Click_Electronic_11");
		GameObject first = null, second = null;
		ComingSoonButton soon = null;
		CloseGameButton close = null;
		Menu(c =>
		{
			first = Page(c, "First", false);
			second = Page(c, "Second", true);
			// The ExitMenu sits on the page that is open, so Escape reopens the first page from
			// it.
			var exit = second.AddComponent<ExitMenu>();
			exit.OpenMenu = first;
			exit.CloseMenu = second;
			soon = Button<ComingSoonButton>(first.transform, "Soon", -300);
			soon.Image = Make<Image>("Image", soon.transform);
			close = Button<CloseGameButton>(first.transform, "Close", 300);
			close.Level = "Boot";
		});
		Press(KeyCode.Escape);
		Assert.Equal((true, false, true), (first.activeSelf, second.activeSelf, Playing("Click_Electronic_11")));

		Assert.False(soon.Image.gameObject.activeSelf);
		// The coming-soon image is shown only while its button has the gaze, and it hides again as
		// soon as the gaze moves to another button.
		Look(soon);
		Assert.True(soon.Image.gameObject.activeSelf);
		Look(close);
		Assert.False(soon.Image.gameObject.activeSelf);

		int changes = 0;
		Game.OnChangeScene += () => changes++;
		// Two clicks before the next frame still cause only one scene change.
		close.Click();
		close.Click();
		Host.Step();
		Assert.Equal(1, changes);
		Assert.Equal("Boot", Application.loadedLevelName);
	}

	[Fact]
	public void TheHelpCanvasFollowsTheCameraItsAimIsHiddenAndSlicesSpin()
	{
		AlignHelpCanvas help = null;
		RotateSlices slice = null;
		Menu(c =>
		{
			help = Make<AlignHelpCanvas>();
			Make<HideMenuCameraAim>();
			slice = new GameObject("Slice", typeof(MeshRenderer)).AddComponent<RotateSlices>();
		});
		// HideMenuCameraAim hides the camera's aim, and the slice's material is at most half
		// opaque.
		Assert.False(Cam.Aim.gameObject.activeSelf);
		Assert.InRange(slice.GetComponent<Renderer>().material.color.a, 0, 0.5f);
		// The private speed field is read so that the expected angle can be computed.
		float speed = Get<float>(slice, "speed");
		Assert.InRange(speed, -100, 100);
		float z = slice.transform.eulerAngles.z;
		Wait(5);
		Assert.InRange(help.transform.position.x, -5, -4.9f);
		// The expected angle is wrapped into 0 to 360, which is the range eulerAngles returns: for
		// z 0 and speed -90, -450 % 360 is -90, +360 gives 270, and % 360 leaves 270.
		Assert.Equal(((z + speed * 5) % 360 + 360) % 360, slice.transform.eulerAngles.z, 1);
	}

	static StartGameButton LevelButton(Transform canvas, string level, float x = 0)
	{
		// StartGameButton finds its Time, Price and BlockedImage children by these names.
		var button = Button<StartGameButton>(canvas, level, x, "Time", "Price", "BlockedImage");
		button.Level = level;
		return button;
	}

	[Fact]
	public void StartGameButtonShowsTheBestTimeAndLoadsItsLevelAfterTheFade()
	{
		// 125.7 s is 2 min 5.7 s, and the label reads "2:05", so the seconds are cut off rather
		// than rounded.
		MissionTimer.SetLevelTime("Level01", 125.7f);
		Sound("Click_Heavy_00");
		Sound("Track");
		StartGameButton start = null;
		Menu(c =>
		{
			// The MusicManager prefab must be set before MusicManager.Play can start the track.
			Make<MusicManagerSpawner>().Prefab = Host.Prefab("MusicManager", typeof(MusicManager));
			var fade = Make<Fade>();
			fade.FadeImage = Make<Image>();
			fade.FadeOurColor = Color.black;
			start = LevelButton(c, "Level01");
		});
		Assert.Equal("2:05", Label(start, "Time"));
		Assert.False(Part(start, "Price").activeSelf || Part(start, "BlockedImage").activeSelf);
		MusicManager.Play("Track");

		// The click plays its sound, stops the music and logs the load event, but the level
		// changes only after the fade, between 0 and 0.4 s later.
		Click(start);
		Assert.True(Playing("Click_Heavy_00"));
		Assert.False(Playing("Track"));
		Assert.Contains("[AnalyticsApi] level.load", Log);
		Assert.Equal("Menu", Application.loadedLevelName);
		Wait(0.4f);
		Assert.Equal("Level01", Application.loadedLevelName);
	}

	[Fact]
	public void OnGearVRTheLevelIsLockedTheOrientationButtonHiddenAndNoStoreSpawned()
	{
		// Android with a VR device present is the case BlockedOnGearVR reacts to.
		Host.Platform = RuntimePlatform.Android;
		Host.VRDevicePresent = true;
		StartGameButton start = null;
		ScreenOrientationButton orientation = null;
		Menu(c =>
		{
			Make<StoreManagerSpawner>().Prefab = Host.Prefab("Store", typeof(StoreManagerOpenIAB));
			start = LevelButton(c, "Level01");
			start.BlockedOnGearVR = true;
			orientation = Button<ScreenOrientationButton>(c, "Orientation", 300);
		});
		// The level reads LOCKED with the blocked image shown, the orientation button is hidden
		// and no store is spawned, even though a spawner is in the scene.
		Assert.Equal("LOCKED", Label(start, "Time"));
		Assert.Equal((true, false, false), (Part(start, "BlockedImage").activeSelf, Part(start, "Price").activeSelf, orientation.gameObject.activeSelf));
		Assert.Null(Object.FindObjectOfType<StoreManager>());
		// Clicking the locked level loads nothing, even after half a second.
		Click(start);
		Wait(0.5f);
		Assert.Equal("Menu", Application.loadedLevelName);
	}

	/// <summary>
	/// StoreMenu's build lambda sets these on every load of the menu, so after a reload they point
	/// at the new buttons; xUnit makes a new instance for each test, so they never carry over
	/// between tests.
	/// </summary>
	StartGameButton start;
	BuyLevelButton1 buy;
	PurchaseMenu purchase;

	/// <summary>A phone's menu with the store, two paid levels and the purchase menu, once billing is ready.</summary>
	void StoreMenu()
	{
		// On Android without a VR device the store is spawned and the levels are priced.
		Host.Platform = RuntimePlatform.Android;
		Menu(c =>
		{
			Make<StoreManagerSpawner>().Prefab = Host.Prefab("Store", typeof(StoreManagerOpenIAB));
			c.gameObject.AddComponent<VrMissionsMenu>();
			start = LevelButton(c, "Level02", -150);
			// Both buttons are paid, each with its own SKU.
			start.SKU = "level_002";
			buy = Button<BuyLevelButton1>(c, "Level03", 150, "Time", "Price", "BlockedImage");
			buy.Level = "Level03";
			buy.SKU = "level_002_001_002";
			purchase = Make<PurchaseMenu>();
			purchase.PriceText = Make<Text>("Price", purchase.transform);
			purchase.PurchaseErrorText = Make<Text>("Error", purchase.transform);
			purchase.BillingSupported = Make<Transform>("Supported", purchase.transform);
			purchase.BillingNotSupported = Make<Transform>("NotSupported", purchase.transform);
			purchase.PurchaseError = Make<Transform>("PurchaseError", purchase.transform);
		});
		// The extra frames give the store time to report billing support and the buttons time to
		// show their prices.
		Host.Step(2);
	}

	/// <summary>Opens the purchase menu with the button's click, then buys with a second one.</summary>
	void Buy(StartGameButton button)
	{
		Click(button);
		Assert.True(purchase.gameObject.activeSelf);
		// The camera has not moved, so this second press goes to the purchase menu that the click
		// opened.
		Press(KeyCode.Space);
		// The purchase result is waited for before the caller checks it.
		Wait(0.6f);
	}

	[Fact]
	public void OnAPhoneAPaidLevelOpensThePurchaseMenuWithItsPriceAndAnUnpaidPurchaseFails()
	{
		StoreMenu();
		Assert.IsType<StoreManagerOpenIAB>(Object.FindObjectOfType<StoreManager>());
		Assert.True(StoreManager.BillingSupported);
		// A paid level shows its price instead of its time, and the purchase menu starts closed.
		Assert.Equal((false, true, false), (Part(start, "Time").activeSelf, Part(start, "Price").activeSelf, purchase.gameObject.activeSelf));

		// Nothing was marked as bought, so the purchase fails and the error view replaces the
		// billing view with the SKU in its message.
		Buy(buy);
		Assert.Equal("$0.99", purchase.PriceText.text);
		Assert.Equal((true, false), (purchase.PurchaseError.gameObject.activeSelf, purchase.BillingSupported.gameObject.activeSelf));
		Assert.Equal("Purchase of level_002_001_002 failed: not paid", purchase.PurchaseErrorText.text);
		Press(KeyCode.Escape);
		Assert.False(purchase.gameObject.activeSelf);

		// The other paid level opens the same purchase menu, with billing shown again, and loads
		// nothing.
		Click(start);
		Assert.Equal((true, true), (purchase.gameObject.activeSelf, purchase.BillingSupported.gameObject.activeSelf));
		Assert.Equal("Menu", Application.loadedLevelName);
	}

	[Fact]
	public void OnlyABoughtSkuWithAValidOrderUnlocksEveryPaidButton()
	{
		StoreMenu();
		// Without an order id only a listed device serial passes, and this device's serial is a digest, never one of them.
		Assert.Matches("^[0-9a-f]{40}$", DeviceInfo.SERIAL);
		// An empty order id and a short one are both refused: each try logs BlockPurchase once,
		// and RemoveAll clears it so the next try counts from zero.
		foreach (var order in new[] { "", "12345" })
		{
			OpenIAB.MarkBought("level_002_001_002", order);
			Buy(buy);
			Assert.Equal(1, Log.RemoveAll(l => l == "[AnalyticsApi] BlockPurchase"));
			Assert.False(purchase.gameObject.activeSelf);
			Assert.NotEqual("NEW", Label(buy, "Time"));
		}

		// An order id in this form passes the validation that is logged below.
		OpenIAB.MarkBought("level_002", "GPA.1234-5678-9012-34567");
		Buy(start);
		Assert.Contains(Log, l => l.StartsWith("StoreManagerOpenIAB.IsValid | "));
		Assert.False(purchase.gameObject.activeSelf);
		// Buying level_002 unlocks both paid buttons, which show NEW and an empty price.
		foreach (var paid in new StartGameButton[] { start, buy })
		{
			Assert.True(Part(paid, "Time").activeSelf);
			Assert.Equal(("NEW", ""), (Label(paid, "Time"), Label(paid, "Price")));
		}
		// The gaze is still on the start button, so Space now loads its level.
		Press(KeyCode.Space);
		Assert.Equal("Level02", Application.loadedLevelName);

		// The store is kept with its inventory, so the next menu shows the bought levels open.
		Host.LoadScene("Menu");
		Host.Step(2);
		// start now refers to the button in the reloaded menu.
		Assert.True(Part(start, "Time").activeSelf);
		Assert.DoesNotContain("StoreManagerOpenIAB.IsBuyed | level_002 | Inventory == null", Log);
		Assert.Single(Object.FindObjectsOfType<StoreManager>());
	}

	[Fact]
	public void ConsumeAllConsumesWhatIsOwnedAndLogsIt()
	{
		OpenIAB.MarkBought("level_002", "GPA.1234-5678-9012-34567");
		Scene(() => Make<ConsumeAll>());
		Host.Step(5);
		// The whole log is compared, so its order and the lack of any extra line are tested as
		// well.
		Assert.Equal(new[] { "Start...", "billing Supported", "purchases: 1", "owned: level_002", "consumed: level_002" }, Log);
	}

	[Fact]
	public void RatingHidesTheQuestionAndPostsTheAnswerWithTheMissionsLevelAndTime()
	{
		// The server answers 200 and "ok" to every path.
		using var http = new LocalHttp(path => (200, "ok"));
		// MissionCompleteParams brings the level and time into the menu scene.
		var mission = MissionCompleteParams.Create();
		mission.Level = "Survive01";
		mission.Time = 125.7f;
		MissionRateButton yes = null;
		GameObject thanks = null;
		Menu(c =>
		{
			yes = Button<MissionRateButton>(c, "Yes", 0);
			thanks = Page(c, "Thanks", false);
			yes.HideObjects = new[] { yes.gameObject };
			// A null entry in ShowObjects must not stop the thanks page from being shown.
			yes.ShowObjects = new[] { thanks, null };
			yes.Question = "fun";
			yes.Answer = "yes";
		}, http.Url + "/api/1", "MissionComplete");
		Click(yes);
		Assert.False(yes.gameObject.activeSelf);
		Assert.True(thanks.activeSelf);
		var rate = Posted(http, "/api/1/analytics/events", "level.rate");
		// The event's level is the scene name, while the mission's own level and time, formatted
		// as "2:05", are in its data together with the question and the answer.
		Assert.Equal("MissionComplete", rate["level"].Value);
		var answer = rate["data"];
		Assert.Equal(("Survive01", "2:05", "fun", "yes"), (answer["name"].Value, answer["time"].Value, answer["question"].Value, answer["answer"].Value));
	}

	[Fact]
	public void VolumeButtonsStepTheMixerKeepTheStepAndPlayTheEffectsTestSound()
	{
		var mixer = Host.Mixer("HardcodeMixer");
		Sound("gun1");
		// The buttons and labels are built on a prefab, so the scene sees them only after
		// SpawnVolumeSettings instantiates it.
		var prefab = Host.Prefab("VolumeSettings");
		var music = Make<Text>("MusicLabel", prefab.transform);
		var effects = Make<Text>("EffectsLabel", prefab.transform);
		VolumeChangeButton Volume(string name, float x, VolumeSettings.VolumeType type, int delta, Text text)
		{
			var button = Button<VolumeChangeButton>(prefab.transform, name, x);
			button.VolumeType = type;
			button.VolumeDelta = delta;
			button.VolumeText = text;
			return button;
		}
		Volume("MusicDown", -300, VolumeSettings.VolumeType.MusicVolume, -1, music);
		Volume("MusicUp", 0, VolumeSettings.VolumeType.MusicVolume, 1, music);
		Volume("EffectsDown", 300, VolumeSettings.VolumeType.EffectsVolume, -1, effects);
		GameObject spawned = null;
		Menu(c =>
		{
			var spawner = Make<SpawnVolumeSettings>("Volume", c);
			spawner.Prefab = prefab;
			spawner.OnSpawn(go => spawned = go);
		});
		Assert.Equal(new Vector3(0, 0, 10), spawned.transform.position);
		// GetComponentsInChildren follows the hierarchy order, so the array holds MusicDown,
		// MusicUp and EffectsDown.
		var buttons = spawned.transform.GetComponentsInChildren<VolumeChangeButton>();
		// The label is read from the spawned copy, because the prefab's own Text is not the one
		// that changes.
		music = buttons[0].VolumeText;
		Assert.Equal("100%", music.text);

		// Volume moves in steps of 25%, stored as 0 to 4: 100% is step 4, and one step down gives
		// step 3, 75% and -6 on the mixer.
		Click(buttons[0]);
		Assert.Equal(("75%", -6f, 3), (music.text, mixer.floats["MusicVolume"], PlayerPrefs.GetInt("MusicVolume")));
		// Four more presses go 2, 1, 0, 0, so the step stops at 0, which is 0% and -100.
		for (int i = 0; i < 4; i++) Press(KeyCode.Space);
		Assert.Equal(("0%", -100f, 0), (music.text, mixer.floats["MusicVolume"], PlayerPrefs.GetInt("MusicVolume")));
		// One step up from 0 gives 25% and -25.
		Click(buttons[1]);
		Assert.Equal(("25%", -25f), (music.text, mixer.floats["MusicVolume"]));

		// The effects volume is stepped apart from the music and plays gun1 as its test sound one
		// frame later.
		Click(buttons[2]);
		Host.Step();
		Assert.Equal(("75%", -6f), (buttons[2].VolumeText.text, mixer.floats["EffectsVolume"]));
		Assert.True(Playing("gun1"));
	}

	[Fact]
	public void GamePadLookButtonCyclesTheModesOfTheRigsGamePadLookAndHidesWithoutOne()
	{
		GamePadLookButton button = null;
		Action<Transform> menu = c =>
		{
			button = Button<GamePadLookButton>(c, "Look", 0);
			button.Text = Make<Text>("Label", button.transform);
		};
		// The rig puts a GamePadLook on the camera, so the button has modes to cycle through.
		Menu(menu, rig: rig =>
		{
			var look = Child(rig, "GamePadLook", Vector3.zero).AddComponent<GamePadLook>();
			look.YawTarget = look.PitchTarget = look.transform;
		});
		Host.Step(2);
		Assert.Equal("Smooth Rotation", button.Text.text);
		Look(button);
		// Four presses go through modes 1, 2 and 3 and back to 0, and each mode is saved in
		// PlayerPrefs as it is chosen.
		var seen = new List<(string, int)>();
		for (int i = 0; i < 4; i++)
		{
			Press(KeyCode.Space);
			seen.Add((button.Text.text, PlayerPrefs.GetInt("settings.input.gamepad.look.mode")));
		}
		Assert.Equal(new[] { ("Fixed Speed Rotation", 1), ("Push to Rotate", 2), ("Discrete Rotation", 3), ("Smooth Rotation", 0) }, seen);

		// The second load passes no rig, so there is no GamePadLook and the button hides itself.
		Menu(menu);
		Host.Step(2);
		Assert.False(button.gameObject.activeSelf);
	}

	[Fact]
	public void ScreenOrientationButtonTogglesLandscapeLeftAndRight()
	{
		ScreenOrientationButton button = null;
		Menu(c =>
		{
			button = Button<ScreenOrientationButton>(c, "Orientation", 0);
			button.Text = Make<Text>("Label", button.transform);
		});
		// The label starts at Landscape Left; each click switches Screen.orientation and the label
		// to the other side.
		Assert.Equal("Landscape Left", button.Text.text);
		Click(button);
		Assert.Equal((ScreenOrientation.LandscapeRight, "Landscape Right"), (Screen.orientation, button.Text.text));
		Press(KeyCode.Space);
		Assert.Equal((ScreenOrientation.LandscapeLeft, "Landscape Left"), (Screen.orientation, button.Text.text));
	}

	static GamepadCalibration Calibration()
	{
		var calibration = Make<GamepadCalibration>();
		// The field names are spelled as GamepadCalibration declares them.
		calibration.ConnectVew = Make<Transform>("Connect");
		calibration.CalibrationVew = Make<Transform>("Calibrate");
		calibration.GamePadIcon = Make<GamePadIcon>("Icon", calibration.CalibrationVew);
		foreach (var name in new[] { "Action1", "Action2", "Action3", "Action4", "Start" })
			Set(calibration.GamePadIcon, name, Make<Image>(name, calibration.GamePadIcon.transform));
		calibration.ButtonUsedWarningImage = Make<Image>("Warning");
		calibration.ButtonUsedWarningText = Make<Text>("WarningText");
		return calibration;
	}

	[Fact]
	public void CalibrationWaitsForAGamepadRecordsEachButtonWarnsOnAUsedKeyAndSavesTheMapping()
	{
		// The server receives the mapping that is posted once calibration ends.
		using var http = new LocalHttp(path => (200, "ok"));
		Host.Platform = RuntimePlatform.Android;
		// The build order puts Menu after GamePad, and the test expects Menu to be loaded once
		// calibration ends.
		Host.SetBuildOrder("GamePad", "Menu");
		GamepadCalibration calibration = null;
		Menu(c =>
		{
			calibration = Calibration();
			// With GamepadsApi on the ServerApi prefab, the mapping is sent to the local server.
			Object.FindObjectOfType<ServerApiSpawner>().Prefab.AddComponent<GamepadsApi>();
		}, http.Url + "/api/1", "GamePad");
		// With no joystick connected, the connect view stays open.
		Wait(1);
		Assert.True(calibration.ConnectVew.gameObject.activeSelf);
		Assert.False(calibration.CalibrationVew.gameObject.activeSelf);

		// Within 1.1 s of a joystick name appearing, the calibration view opens.
		Host.SetJoystickNames("Pad X");
		Wait(1.1f);
		Assert.Contains("Gamepad Connected", Log);
		Assert.True(calibration.CalibrationVew.gameObject.activeSelf);
		var icon = calibration.GamePadIcon;
		// Ten samples over one second show Action1 blinking between grey and white, and ordering
		// by red puts grey first, while Start stays grey until its turn.
		var colors = Enumerable.Range(0, 10).Select(i => { Wait(0.1f); return icon.Action1.color; }).Distinct().ToList();
		Assert.Equal(new[] { Color.grey, Color.white }, colors.OrderBy(c => c.r));
		Assert.Equal(Color.grey, icon.Start.color);
		// Cut off after two buttons, the calibration starts over from the first when the pad comes back.
		Press(KeyCode.JoystickButton0);
		Press(KeyCode.JoystickButton1);
		Host.SetJoystickNames();
		Wait(1.1f);
		Host.SetJoystickNames("Pad X");
		Wait(1.1f);
		Assert.Contains("Gamepad Disconnected", Log);

		// The first press is recorded as Action1; pressing the same button again for Action2 marks
		// Action1 red and shows the warning.
		Press(KeyCode.JoystickButton0);
		Press(KeyCode.JoystickButton0);
		Assert.Equal(Color.red, icon.Action1.color);
		Assert.True(calibration.ButtonUsedWarningImage.enabled && calibration.ButtonUsedWarningText.enabled);
		Assert.Contains("[AnalyticsApi] button.used", Log);
		// After two seconds the warning hides and the colour goes back to grey.
		Wait(2.1f);
		Assert.Equal(Color.grey, icon.Action1.color);
		Assert.False(calibration.ButtonUsedWarningImage.enabled);

		// The remaining four presses fill Action2 to Action4 and Start, which ends the
		// calibration.
		foreach (var key in new[] { KeyCode.JoystickButton1, KeyCode.JoystickButton2, KeyCode.JoystickButton3, KeyCode.JoystickButton9 })
			Press(key);
		Assert.Equal("Menu", Application.loadedLevelName);
		var saved = new Dictionary<InputControlType, KeyCode>
		{
			{ InputControlType.Action1, KeyCode.JoystickButton0 }, { InputControlType.Action2, KeyCode.JoystickButton1 },
			{ InputControlType.Action3, KeyCode.JoystickButton2 }, { InputControlType.Action4, KeyCode.JoystickButton3 },
			{ InputControlType.Start, KeyCode.JoystickButton9 },
		};
		Assert.Equal(saved, GamepadMapping.GetCurrentMapping().Buttons);
		// The saved mapping is keyed by the joystick's name.
		Assert.Contains("\"Pad X\"", PlayerPrefs.GetString("settings.input.gamepad.mapping"));

		// The posted mapping holds the joystick name and each button as its KeyCode name.
		var mapping = Posted(http, "/api/1/gamepads/mapping");
		Assert.Equal("Pad X", mapping["joy"].Value);
		Assert.Equal("JoystickButton9", mapping["buttons"]["Start"].Value);
	}

	[Fact]
	public void ASavedMappingIsAcceptedAtTheFirstPressUntilResetGamepadButtonClearsIt()
	{
		Host.Platform = RuntimePlatform.Android;
		Host.SetBuildOrder("GamePad", "Menu");
		Host.SetJoystickNames("Pad X");
		// The saved mapping gives Pad X's Action1 as JoystickButton5.
		PlayerPrefs.SetString("settings.input.gamepad.mapping", "{\"Pad X\":{\"Action1\":\"JoystickButton5\"}}");
		ResetGamepadButton reset = null;
		// The Menu scene is only registered here, so loading GamePad can later return to it.
		MenuScene("Menu", c =>
		{
			reset = Button<ResetGamepadButton>(c, "Reset", 0);
			reset.Level = "GamePad";
		});
		Menu(c => Calibration(), name: "GamePad");
		Wait(1);
		// A press that matches the saved mapping ends the calibration at once and returns to Menu.
		Press(KeyCode.JoystickButton5);
		Assert.Equal("Menu", Application.loadedLevelName);

		// Menu was loaded by the calibration rather than by Menu(), so the camera must be readied
		// here.
		Ready();
		// Reset clears the current mapping and the saved one, flags a recalibration in
		// SessionState and loads GamePad.
		Click(reset);
		Assert.Empty(GamepadMapping.GetCurrentMapping().Buttons);
		Assert.DoesNotContain("Pad X", PlayerPrefs.GetString("settings.input.gamepad.mapping"));
		Assert.Equal("true", SessionState.Data["GamepadRecalibration"].Value);
		Assert.Equal("GamePad", Application.loadedLevelName);
		Wait(1);
		// With the mapping gone, the same press is no longer accepted, and the scene stays on
		// GamePad.
		Press(KeyCode.JoystickButton5);
		Assert.Equal("GamePad", Application.loadedLevelName);
	}

	[Fact]
	public void LookingAtRestartForTwoSecondsRecentersAndReloadsAndTheMogaHintFollowsTheGamepad()
	{
		// A joystick with this name shows the Moga hint, and a different name hides it within 2.1
		// s.
		Host.SetJoystickNames("Moga Pro HID");
		Image restart = null, moga = null;
		Menu(c =>
		{
			Make<Cardboard>();
			restart = Button<RestartCalibration>(c, "Restart", 300).GetComponent<Image>();
			restart.fillAmount = 0;
			moga = Make<Image>("Moga");
			Make<Text>("Hint", moga.transform);
			moga.gameObject.AddComponent<MogaHint>();
		}, name: "GamePad");
		Assert.True(moga.enabled && moga.GetComponentInChildren<Text>().enabled);
		Host.SetJoystickNames("Xbox");
		Wait(2.1f);
		Assert.False(moga.enabled || moga.GetComponentInChildren<Text>().enabled);

		// Look waits 0.2 s, so the fill reaches about half after one second of gaze, which puts a
		// full fill at about two seconds.
		Look(restart);
		Wait(0.8f);
		Assert.InRange(restart.fillAmount, 0.45f, 0.55f);
		// After 0.3 s without gaze the fill has fallen back to between 0.15 and 0.35.
		Look(null);
		Wait(0.1f);
		Assert.InRange(restart.fillAmount, 0.15f, 0.35f);
		var cardboard = Cardboard.SDK;
		var first = restart;
		Look(restart);
		Wait(2);
		Assert.Contains("[AnalyticsApi] gamepad.restart", Log);
		Assert.Equal(1, cardboard.recentered);
		// The reload destroys the old image, so Unity's equality compares it equal to null, while
		// the build lambda has set restart to the new one.
		Assert.True(first == null && restart != null);
		Assert.Equal("GamePad", Application.loadedLevelName);
	}

	[Fact]
	public void CardboardRecenterRecentersTheCardboardWithoutAVrDeviceElseTheTracking()
	{
		Scene(() =>
		{
			Make<Cardboard>();
			Make<CardboardRecenter>();
		});
		// The tracking count is read first, so that only the change caused here is checked.
		int tracking = UnityEngine.VR.InputTracking.recentered;
		Host.Step(2);
		// Without a VR device only the Cardboard SDK is recentred; once a device is present, only
		// the VR tracking is.
		Assert.Equal((1, tracking), (Cardboard.SDK.recentered, UnityEngine.VR.InputTracking.recentered));
		Host.VRDevicePresent = true;
		Make<CardboardRecenter>();
		Host.Step(2);
		Assert.Equal((1, tracking + 1), (Cardboard.SDK.recentered, UnityEngine.VR.InputTracking.recentered));
	}

	[Fact]
	public void BelowThirtyFiveFpsLensCorrectionTurnsDistortionOffForTheRestOfTheSession()
	{
		Scene(() =>
		{
			Services();
			Make<LensCorrectionManager>();
			Make<Cardboard>();
		});
		// At the host's default frame rate the check logs fps.enabled and keeps Unity's distortion
		// correction.
		Wait(2.1f);
		Assert.Contains("[AnalyticsApi] fps.enabled", Log);
		Assert.Equal(Cardboard.DistortionCorrectionMethod.Unity, Cardboard.SDK.DistortionCorrection);

		// A frame time of 0.04 s is 25 fps, below the threshold, so correction is turned off after
		// the scene change.
		Host.FrameTime = 0.04f;
		Host.RegisterScene("Level2", () => { });
		Game.ChangeScene("Level2");
		Wait(1.1f);
		Assert.Contains("OnLevelWasLoaded: Level2", Log);
		Assert.Contains("[AnalyticsApi] fps.disabled", Log);
		// A Cardboard created later still gets None, so the choice outlives the object it was
		// first applied to.
		var cardboard = Make<Cardboard>();
		Wait(1.1f);
		Assert.Equal(Cardboard.DistortionCorrectionMethod.None, cardboard.DistortionCorrection);

		// At 0.02 s, that is 50 fps, the correction stays off in the next scene, and fps.disabled
		// is not logged again.
		Host.FrameTime = 0.02f;
		Host.RegisterScene("Level3", () => Make<Cardboard>());
		Game.ChangeScene("Level3");
		Host.Step();
		Assert.Equal(Cardboard.DistortionCorrectionMethod.None, Cardboard.SDK.DistortionCorrection);
		Wait(1.1f);
		Assert.Single(Log, "[AnalyticsApi] fps.disabled");
	}

	[Fact]
	public void TheScreenshotActionSavesAPngNamedWithTheDate()
	{
		Scene(() =>
		{
			Services();
			Make<TakeScreenshot>();
		});
		Host.Step();
		// RightShift triggers the screenshot, and the saved path is taken from the log line.
		Press(KeyCode.RightShift);
		string file = Log.Single(l => l.StartsWith("Save Screenshot: ")).Substring("Save Screenshot: ".Length);
		Assert.Equal(Path.Combine(Environment.CurrentDirectory, "Screenshots"), Path.GetDirectoryName(file));
		// The file name must parse exactly in this date format and be no more than ten seconds
		// old.
		var taken = DateTime.ParseExact(Path.GetFileNameWithoutExtension(file), "yyyy-MM-dd-HH-mm-ss", null);
		Assert.InRange((DateTime.Now - taken).TotalSeconds, 0, 10);
		// These four bytes start every PNG file.
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file).Take(4));
		File.Delete(file);
	}

	[Fact]
	public void OnAPhoneTheMobileInputAnswersKeysMouseAxesAndTheCalibratedGamepad()
	{
		Host.Platform = RuntimePlatform.Android;
		Host.SetJoystickNames("Pad X");
		// The calibrated entry makes JoystickButton2 count as Action3 for the mobile input.
		GamepadMapping.GetCurrentMapping().Buttons[InputControlType.Action3] = KeyCode.JoystickButton2;
		TakeScreenshot screenshot = null;
		Scene(() =>
		{
			var spawner = Make<InputManagerSpawner>();
			spawner.StandalonePrefab = Host.Prefab("Standalone", typeof(TpsStandalonePlayerInput));
			spawner.MobilePrefab = Host.Prefab("Mobile", typeof(TpsMobilePlayerInput));
			screenshot = Make<TakeScreenshot>();
		});
		// On Android the spawner picks the mobile prefab.
		Assert.IsType<TpsMobilePlayerInput>(Object.FindObjectOfType<PlayerInput>());
		var jump = PlayerInput.GetAction("Jump");
		Host.SetKey(KeyCode.Space, true);
		Host.Step();
		// WasPressed is true only on the frame the key goes down, while IsPressed stays true while
		// it is held.
		Assert.True(jump.WasPressed && jump.IsPressed);
		Host.Step();
		Assert.True(!jump.WasPressed && jump.IsPressed);

		// Keys, the mouse button, joystick buttons and axes are all set for the same frame, so one
		// Step checks them together.
		Host.SetKey(KeyCode.Space, false);
		Host.SetMouseButton(1, true);
		Host.SetKey(KeyCode.JoystickButton2, true);
		Host.SetKey(KeyCode.JoystickButton0, true);
		Host.SetAxis("Horizontal", 0.5f);
		Host.SetAxis("joystick 1 analog 2", -0.7f);
		Host.Step();
		Assert.False(jump.IsPressed);
		Assert.True(PlayerInput.GetAction("Zoom").IsPressed);
		Assert.True(PlayerInput.GetAction("Shoot").WasPressed && PlayerInput.GetAction("Click").IsPressed);
		Assert.Equal((0.5f, -0.7f), (PlayerInput.GetAxis("MoveHorizontal").Value, PlayerInput.GetAxis("LookHorizontal").Value));
		// The mobile input has no Screenshot action, so TakeScreenshot logs that and disables
		// itself.
		Assert.Contains("[PlayerInput.GetAction] no action: Screenshot", Log);
		Assert.False(screenshot.enabled);
		// A scene that holds the input object itself keeps the one from before and its actions.
		Scene(() => Make<TpsMobilePlayerInput>());
		Host.Step();
		Assert.Single(Object.FindObjectsOfType<PlayerInput>());
		// The second scene's own input object is dropped in favour of the first, so the same
		// action objects are returned.
		Assert.Same(jump, PlayerInput.GetAction("Jump"));
	}

	[Fact]
	public void PerformanceTestShowsTheFpsAndWarnsBelowItsMinimumBeforeLoadingGamePad()
	{
		var texts = new Dictionary<string, Text>();
		// The scene lambda reads min on each load, so changing it before the next load changes
		// MinFPS.
		float min = 30;
		Host.RegisterScene("Performance", () =>
		{
			var test = Make<PerformanceTest>();
			test.MinFPS = min;
			foreach (var name in new[] { "WaitText", "SorryText", "WarningText", "WaitCounterText", "FpsText" })
				Set(test, name, texts[name] = Make<Text>(name));
		});
		Host.LoadScene("Performance");
		Wait(1.1f);
		// At 50 fps against a minimum of 30 the test passes and moves on to GamePad.
		Assert.Equal("FPS: 50", texts["FpsText"].text);
		Assert.Equal("GamePad", Application.loadedLevelName);

		// With a minimum of 60, the 50 fps reading turns red, the warning shows with a five-second
		// countdown, and GamePad loads only when it runs out.
		min = 60;
		Host.LoadScene("Performance");
		Wait(1.1f);
		Assert.Equal(("FPS: 50", Color.red), (texts["FpsText"].text, texts["FpsText"].color));
		Assert.Equal("(5)", texts["WaitCounterText"].text);
		Assert.True(texts["WarningText"].gameObject.activeSelf);
		Assert.False(texts["WaitText"].gameObject.activeSelf || texts["SorryText"].gameObject.activeSelf);
		Assert.Equal("Performance", Application.loadedLevelName);
		Wait(5);
		Assert.Equal("GamePad", Application.loadedLevelName);
	}
}
