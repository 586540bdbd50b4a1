/*
 * Checks the start-up services: config loading with a PlayerPrefs cache and online refresh, the
 * server and analytics API, object pooling, sound and music, input actions, the FPS counter, the
 * HUD log, the event bus, quitting and the boot scene. Most tests build a scene whose spawner
 * receives a prefab made by Host.Prefab, then step frames and check state, the Log, PlayerPrefs or
 * the requests a LocalHttp server recorded. When stored values must exist before start or outlive
 * Host.Reset, Host.PrefsFile points PlayerPrefs at a temp file, which the test deletes at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Oblerio;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The game's start and services.</summary>
public class ServicesTests : World
{
	static void ConfigScene(string url)
	{
		Scene(() =>
		{
			var prefab = Host.Prefab("Config", typeof(Config));
			prefab.GetComponent<Config>().CunfigUrl = url;
			Make<ConfigSpawner>().Prefab = prefab;
		});
	}

	[Fact]
	public void ConfigLoadsTheBundledCopyThenTheOnlineOneAndCachesIt()
	{
		// StepUntil waits until the online server_ip replaces the bundled value. After that, the
		// raw response is cached in PlayerPrefs under settings.config and only one Config exists.
		const string online = "{\"1.0\":{\"multiplayer\":{\"server_ip\":\"127.0.0.9\",\"server_port\":7}}}";
		using var http = new LocalHttp(path => (200, online));
		ConfigScene(http.Url + "/config.json");

		Assert.Contains("settings.config NOT FOUND IN PlayerPrefs", Log);
		Assert.Equal("127.0.0.1", Config.Data["multiplayer"]["server_ip"].Value);
		Assert.Equal(10422, Config.Data["multiplayer"]["server_port"].AsInt);

		StepUntil(() => Config.Data["multiplayer"]["server_ip"].Value == "127.0.0.9");
		Assert.Equal(online, PlayerPrefs.GetString("settings.config"));
		Assert.Single(FindObjects<Config>());
	}

	[Fact]
	public void ConfigStartsFromTheCachedCopyAndStopsRetryingAfterFiveLoads()
	{
		string prefs = Path.GetTempFileName();
		// The prefs file is seeded with an escaped settings.config entry, so the cached copy is
		// the starting data.
		File.WriteAllText(prefs, "{\"settings.config\":\"{\\\"1.0\\\":{\\\"multiplayer\\\":{\\\"server_ip\\\":\\\"127.0.0.5\\\"}}}\"}");
		Host.PrefsFile = prefs;
		// The server always answers 500, so every load fails. After five logged errors, a further
		// 12 s must bring no sixth request.
		using var http = new LocalHttp(path => (500, "down"));
		ConfigScene(http.Url + "/config.json");
		Assert.Contains("SUCCESS load CONFIG for 1.0 from PlayerPrefs", Log);
		Assert.Equal("127.0.0.5", Config.Data["multiplayer"]["server_ip"].Value);

		StepUntil(() => Log.Count(l => l.StartsWith("[Donwload config ERROR]")) == 5, 30);
		Wait(12);
		Assert.Equal(5, http.Requests.Count);
		File.Delete(prefs);
	}

	static T[] FindObjects<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectsOfType<T>();
	}

	static void ApiScene(string api_path)
	{
		Scene(() =>
		{
			// ServerApi and AnalyticsApi share one prefab; the analytics posts go to ApiPath plus
			// /analytics/events.
			var prefab = Host.Prefab("ServerApi", typeof(ServerApi), typeof(AnalyticsApi));
			prefab.GetComponent<ServerApi>().ApiPath = api_path;
			Make<ServerApiSpawner>().Prefab = prefab;
		});
	}

	/// <summary>
	/// Splits a URL-encoded form body into named fields.
	/// </summary>
	static System.Collections.Specialized.NameValueCollection Form(string body)
	{
		return System.Web.HttpUtility.ParseQueryString(body);
	}

	[Fact]
	public void AnalyticsEventsArePostedToTheApiWithTheFormFields()
	{
		using var http = new LocalHttp(path => (200, "ok"));
		ApiScene(http.Url + "/api/1");
		// The first request is the app.start event sent at start-up, so the test waits for it
		// before logging its own event.
		StepUntil(() => http.Requests.Count == 1);
		AnalyticsApi.LogEvent("Player", "player.dead", "source", "3");
		StepUntil(() => http.Requests.Count == 2);

		var requests = http.Requests.ToArray();
		Assert.All(requests, r => Assert.Equal(("POST", "/api/1/analytics/events"), (r.Method, r.Path)));
		// Each post is a form with env, type, platform, version, the install key from PlayerPrefs,
		// and a JSON data field. LogEvent's trailing pair becomes data.data.source = 3.
		var start = Form(requests[0].Body);
		Assert.Equal("prod", start["env"]);
		Assert.Equal("None", start["type"]);
		Assert.Equal("LinuxPlayer", start["platform"]);
		Assert.Equal("1.0", start["version"]);
		Assert.Equal(PlayerPrefs.GetString("app.install.key"), start["install"]);
		Assert.Equal("app.start", JSON.Parse(start["data"])["event"].Value);
		var dead = JSON.Parse(Form(requests[1].Body)["data"]);
		Assert.Equal("player.dead", dead["event"].Value);
		Assert.Equal("Player", dead["object"].Value);
		Assert.Equal("3", dead["data"]["source"].Value);
	}

	[Fact]
	public void AFailedRequestIsRetriedAndTheInstallKeyOutlivesTheRun()
	{
		string prefs = Path.GetTempFileName();
		// Deleting the temp file leaves a path with no prefs yet, so the install key is created
		// during this run.
		File.Delete(prefs);
		Host.PrefsFile = prefs;
		int calls = 0;
		// Only the first call fails. After 4 s there is still a single request, and the retry that
		// follows sends the same body.
		using var http = new LocalHttp(path => (++calls == 1 ? 500 : 200, ""));
		ApiScene(http.Url + "/api/1");
		StepUntil(() => http.Requests.Count == 1);
		Wait(4);
		Assert.Single(http.Requests);
		StepUntil(() => http.Requests.Count == 2);
		Assert.Equal(http.Requests.First().Body, http.Requests.Last().Body);

		// After Host.Reset with the same prefs file, the key reads back unchanged, so it was
		// written to that file.
		string key = PlayerPrefs.GetString("app.install.key");
		Host.Reset();
		Host.PrefsFile = prefs;
		Assert.Equal(key, PlayerPrefs.GetString("app.install.key"));
		File.Delete(prefs);
	}

	static GameObject PoolScene()
	{
		var prefab = Host.Prefab("Box", typeof(PoolItem));
		Host.RegisterAsset("Box", prefab);
		// The Box item is registered as an asset, and a SpawnPoolManager creates the pool manager
		// when the scene is built.
		Scene(() => Make<SpawnPoolManager>().Prefab = Host.Prefab("PoolManager", typeof(PoolManager)));
		return prefab;
	}

	[Fact]
	public void ThePoolReusesReleasedItemsAndReleasesAllOnASceneChange()
	{
		PoolScene();
		var a = PoolManager.Pool("Box", Vector3.one, Quaternion.identity);
		var b = PoolManager.Pool("Box", Vector3.zero, Quaternion.identity);
		Assert.NotSame(a, b);
		Assert.Equal(Vector3.one, a.transform.position);
		// Release deactivates the item, and the next Pool call for that name hands back the same
		// instance.
		a.Release();
		Assert.False(a.gameObject.activeSelf);
		Assert.Same(a, PoolManager.Pool("Box", Vector3.zero, Quaternion.identity));

		// ChangeScene releases every item at once, before the load. After one step the item object
		// still exists and Next is the loaded scene.
		Game.ChangeScene("Next");
		Assert.False(a.IsActive || b.IsActive);
		Host.Step();
		Assert.True(a);
		Assert.Equal("Next", Application.loadedLevelName);
	}

	[Fact]
	public void AnUnknownPoolNameLogsItsError()
	{
		PoolScene();
		// An unknown name returns null and logs the message instead of throwing.
		Assert.Null(PoolManager.Pool("Nope"));
		Assert.Contains("ObjectPoolingManager.Pools not ContainsKey: Nope", Log);
	}

	/// <summary>
	/// Registers, under name, a prefab holding an AudioSource with a clip of the given length in
	/// seconds.
	/// </summary>
	static GameObject Sound(string name, float seconds)
	{
		var prefab = Host.Prefab(name, typeof(AudioSource));
		prefab.GetComponent<AudioSource>().clip = Host.Clip(name, seconds);
		Host.RegisterAsset(name, prefab);
		return prefab;
	}

	[Fact]
	public void SoundsAndMusicPlayTheirRegisteredSourcesWithTheSavedVolumes()
	{
		var mixer = Host.Mixer("HardcodeMixer");
		// The saved levels 2 and 1 show up on the mixer as -12 for effects and -25 for music after
		// the first step.
		PlayerPrefs.SetInt("EffectsVolume", 2);
		PlayerPrefs.SetInt("MusicVolume", 1);
		Sound("gun1", 1);
		Sound("Track", 60);
		Scene(() =>
		{
			Make<SoundManagerSpawner>().Prefab = Host.Prefab("SoundManager", typeof(SoundManager));
			Make<MusicManagerSpawner>().Prefab = Host.Prefab("MusicManager", typeof(MusicManager));
		});
		Host.Step();
		Assert.Equal(-12, mixer.floats["EffectsVolume"]);
		Assert.Equal(-25, mixer.floats["MusicVolume"]);

		// The effect plays at the given position and has stopped once its one-second clip is over.
		SoundManager.Play("gun1", Vector3.up);
		var gun = FindObjects<AudioSource>().Single(s => s.clip.name == "gun1");
		Assert.True(gun.isPlaying);
		Assert.Equal(Vector3.up, gun.transform.position);
		Wait(1.1f);
		Assert.False(gun.isPlaying);

		MusicManager.Play("Track");
		var track = FindObjects<AudioSource>().Single(s => s.clip.name == "Track");
		Assert.True(track.isPlaying);
		MusicManager.Stop();
		Assert.False(track.isPlaying);
		// An unregistered name plays nothing and logs the resource error.
		SoundManager.Play("Missing");
		Assert.Contains("[SoundManager.GetAudioSource] Resource not found: Missing", Log);
	}

	[Fact]
	public void InputActionsFollowTheHostsKeysButtonsAndSticks()
	{
		Scene(() =>
		{
			var spawner = Make<InputManagerSpawner>();
			// Both platform slots get the same standalone input, so the key mapping tested here
			// applies whichever slot the spawner picks.
			spawner.StandalonePrefab = spawner.MobilePrefab = Host.Prefab("Input", typeof(TpsStandalonePlayerInput));
		});
		var jump = PlayerInput.GetAction("Jump");
		Host.SetKey(KeyCode.Space, true);
		// On the first frame Space is both newly pressed and held, and Click also reads as
		// pressed. On the next frame only IsPressed holds.
		Host.Step();
		Assert.True(jump.WasPressed && jump.IsPressed);
		Assert.True(PlayerInput.GetAction("Click").IsPressed);
		Host.Step();
		Assert.False(jump.WasPressed);
		Assert.True(jump.IsPressed);

		Host.SetMouseButton(0, true);
		Host.SetKey(KeyCode.D, true);
		// Mouse button 0 maps to Shoot, D to MoveHorizontal at 1, and the second analog axis to
		// LookHorizontal, passed through as -0.7.
		Host.SetAxis("joystick 1 analog 2", -0.7f);
		Host.Step();
		Assert.True(PlayerInput.GetAction("Shoot").IsPressed);
		Assert.Equal(1, PlayerInput.GetAxis("MoveHorizontal").Value);
		Assert.Equal(-0.7f, PlayerInput.GetAxis("LookHorizontal").Value, 3);

		Host.SetMouseButton(0, false);
		// Joystick button 3 triggers SwitchWeapon. Asking for an unknown action returns null and
		// logs an error.
		Host.SetKey(KeyCode.JoystickButton3, true);
		Host.Step();
		Assert.True(PlayerInput.GetAction("SwitchWeapon").WasPressed);
		Assert.False(PlayerInput.GetAction("Shoot").IsPressed);
		Assert.Null(PlayerInput.GetAction("Fly"));
		Assert.Contains("[PlayerInput.GetAction] no action: Fly", Log);

		// A scene that holds the input object itself, loaded again, keeps the first one and its actions.
		Scene(() => Make<TpsStandalonePlayerInput>(), "Menu");
		Host.LoadScene("Menu");
		Host.Step();
		Assert.Single(FindObjects<PlayerInput>());
		Assert.Same(jump, PlayerInput.GetAction("Jump"));
	}

	[Fact]
	public void TheFpsCounterShowsTheFrameRate()
	{
		FpsCounterCanvas canvas = null;
		Scene(() =>
		{
			var prefab = Host.Prefab("FpsCounter", typeof(FpsCounter));
			prefab.GetComponent<FpsCounter>().Text = Make<Text>("Text", prefab.transform);
			Make<FpsCounterSpawner>().Prefab = prefab;
			canvas = Make<FpsCounterCanvas>();
			canvas.Text = Make<Text>();
		});
		// After just over one second of frames, the counter reads 50 with an FPS suffix, while the
		// canvas shows the bare number.
		Wait(1.05f);
		Assert.Equal("50 FPS", FindObjects<FpsCounter>().Single().Text.text);
		Assert.Equal("50", canvas.Text.text);
	}

	[Fact]
	public void TheHudLogKeepsTheNewestRowsOnTopUntilTheirTime()
	{
		HudLogCanvas hud = null;
		Scene(() =>
		{
			hud = Make<HudLogCanvas>();
			var row = Host.Prefab("Row", typeof(RectTransform), typeof(Image), typeof(HudLogRow)).GetComponent<HudLogRow>();
			row.Text = Make<Text>("Text", row.transform);
			hud.HudLogRowPrefab = row;
		});
		// Five messages are written two frames apart; each lasts 8 s except the last, which lasts
		// 2 s. Four rows show, newest on top.
		for (int i = 1; i <= 5; i++)
		{
			HudLogCanvas.Write("message " + i, i == 5 ? 2 : 8);
			Host.Step(2);
		}
		string[] Rows() => hud.GetComponentsInChildren<HudLogRow>().OrderByDescending(r => r.transform.localPosition.y).Select(r => r.Text.text).ToArray();
		Assert.Equal(new[] { "message 5", "message 4", "message 3", "message 2" }, Rows());
		// After 2.1 s message 5 has expired, leaving three rows, and the newest now sits at y 0,
		// the top slot.
		Wait(2.1f);
		Assert.Equal(3, hud.GetComponentsInChildren<HudLogRow>().Length);
		Assert.Equal(0, hud.GetComponentsInChildren<HudLogRow>().Max(r => r.transform.localPosition.y));

		// Three in one frame: the oldest rows go, down to MessageLimit.
		for (int i = 6; i <= 8; i++) HudLogCanvas.Write("message " + i, 8);
		// Rows 4, 3 and 2 plus three new ones make six, so the two oldest go and 8, 7, 6, 4
		// remain.
		Host.Step(2);
		Assert.Equal(new[] { "message 8", "message 7", "message 6", "message 4" }, Rows());
	}

	[Fact]
	public void EventBusDeliversToItsSubscribersUntilTheyLeave()
	{
		object seen = null;
		// once starts as null so its own lambda can refer to it when it unsubscribes itself.
		Action<object> handler = o => seen = o, once = null;
		once = o => EventBus.UnSubscribe("enemy.death", once);
		// One that leaves while the event runs: the next still gets it.
		EventBus.Subscribe("enemy.death", once);
		EventBus.Subscribe("enemy.death", handler);
		EventBus.Trigger("enemy.death", 7);
		Assert.Equal(7, seen);
		// After handler leaves, triggering 8 reaches no one and seen stays 7.
		EventBus.UnSubscribe("enemy.death", handler);
		EventBus.Trigger("enemy.death", 8);
		Assert.Equal(7, seen);
	}

	[Fact]
	public void EscapeQuitsWithItsSoundAndTheCursorIsLocked()
	{
		Sound("Click_Electronic_11", 1);
		Scene(() =>
		{
			Make<SoundManagerSpawner>().Prefab = Host.Prefab("SoundManager", typeof(SoundManager));
			Make<ExitGame>();
			Make<LockCursor>();
		});
		// LockCursor locks and hides the cursor as soon as the scene is built.
		Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
		Assert.False(Cursor.visible);
		Host.Step();
		Host.SetKey(KeyCode.Escape, true);
		// With Escape held, running ten more frames requests a quit and leaves the click sound
		// still playing.
		Host.Run(10);
		Assert.True(Host.QuitRequested);
		Assert.True(FindObjects<AudioSource>().Single().isPlaying);
	}

	[Fact]
	public void BootShowsTheVersionAndLoadsTheNextScene()
	{
		Text text = null;
		// Menu follows Reset in the build order. The first step appends the version on a new line;
		// the second loads Menu and removes ResetScene.
		Host.SetBuildOrder("Reset", "Menu");
		Host.RegisterScene("Menu", () => Make<Text>("MenuTitle"));
		Scene(() =>
		{
			text = Make<Text>();
			text.text = "Oblerio";
			Make<ResetScene>().VersionText = text;
		}, "Reset");
		Host.Step();
		Assert.Equal("Oblerio\nv1.0", text.text);
		Assert.Equal("Reset", SceneManagerName());
		Host.Step();
		Assert.Equal("Menu", SceneManagerName());
		Assert.Null(GameObject.FindObjectOfType<ResetScene>());
		Assert.NotNull(GameObject.FindObjectOfType<Text>());
	}

	/// <summary>
	/// Reads the active scene's name through SceneManager, whereas the other tests read
	/// Application.loadedLevelName.
	/// </summary>
	static string SceneManagerName()
	{
		return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
	}
}
