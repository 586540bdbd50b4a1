// The start: a short console program that does the engine's part for the game's first scene. It builds the objects
// that scene holds, registers the prefabs they instantiate and the scene order, then steps the frames; the game's log
// goes to standard output.
// Usage: dotnet run --project example [seconds] [config URL] [API URL]
using System;
using System.Globalization;
using Oblerio;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
	/// <summary>
	/// Arguments are positional: seconds to run, then the config URL, then the API URL. A missing
	/// one keeps its default, so the API URL cannot be given without the two before it.
	/// </summary>
	static void Main(string[] args)
	{
		// The invariant culture makes "2.5" mean two and a half seconds on any locale. Text that
		// is not a number throws before any setup.
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 3;
		string config_url = args.Length > 1 ? args[1] : "http://127.0.0.1:8080/config.json";
		string api_url = args.Length > 2 ? args[2] : "http://127.0.0.1:8080/api/1";

		Host.PrefsFile = "playerprefs.json";
		Host.Mixer("HardcodeMixer");
		// Reset gets build index 0 and Menu gets index 1; these are the numbers OnLevelWasLoaded
		// receives. Only Reset is given a builder below.
		Host.SetBuildOrder("Reset", "Menu");
		// The lambda captures both URLs, so every load of Reset builds its objects with the
		// addresses from the command line.
		Host.RegisterScene("Reset", () => FirstScene(config_url, api_url));
		Host.LoadScene("Reset");
		Host.Run(seconds, true);
		Console.WriteLine("Active scene: " + Application.loadedLevelName);
	}

	/// <summary>
	/// Sets T's public field Prefab by reflection, so any spawner with a field of that name fits;
	/// for a type without one, GetField gives null and SetValue throws. FirstScene runs as a scene
	/// builder, so the spawner gets its messages only after the builder returns, when Prefab is
	/// already set.
	/// </summary>
	static T Spawner<T>(GameObject prefab) where T : Component
	{
		var spawner = new GameObject(typeof(T).Name).AddComponent<T>();
		typeof(T).GetField("Prefab").SetValue(spawner, prefab);
		return spawner;
	}

	static void FirstScene(string config_url, string api_url)
	{
		var config = Host.Prefab("Config", typeof(Config)).GetComponent<Config>();
		config.CunfigUrl = config_url;
		var api = Host.Prefab("ServerApi", typeof(ServerApi), typeof(AnalyticsApi), typeof(GamepadsApi)).GetComponent<ServerApi>();
		api.ApiPath = api_url;
		api.GetComponent<AnalyticsApi>().LogToConsole = true;

		var fps_prefab = Host.Prefab("FpsCounter", typeof(FpsCounter));
		// The Text sits under the prefab, so Instantiate copies it along with the counter and
		// points the copy's Text field at the copied child; the log row below relies on the same
		// remapping.
		var fps_text = new GameObject("Text", typeof(RectTransform)).AddComponent<Text>();
		fps_text.transform.SetParent(fps_prefab.transform);
		fps_prefab.GetComponent<FpsCounter>().Text = fps_text;

		var input_prefab = Host.Prefab("TpsStandalonePlayerInput", typeof(TpsStandalonePlayerInput));

		Spawner<ConfigSpawner>(config.gameObject);
		Spawner<ServerApiSpawner>(api.gameObject);
		new GameObject("SpawnPoolManager").AddComponent<SpawnPoolManager>().Prefab = Host.Prefab("PoolManager", typeof(PoolManager));
		Spawner<SoundManagerSpawner>(Host.Prefab("SoundManager", typeof(SoundManager)));
		Spawner<MusicManagerSpawner>(Host.Prefab("MusicManager", typeof(MusicManager)));
		var input = new GameObject("InputManagerSpawner").AddComponent<InputManagerSpawner>();
		// The mobile slot gets the standalone input prefab too, so either choice spawns
		// TpsStandalonePlayerInput.
		input.StandalonePrefab = input.MobilePrefab = input_prefab;
		Spawner<FpsCounterSpawner>(fps_prefab);
		Spawner<StoreManagerSpawner>(Host.Prefab("StoreManagerOpenIAB", typeof(StoreManagerOpenIAB)));

		var hud = new GameObject("HudLogCanvas", typeof(RectTransform), typeof(Canvas)).AddComponent<HudLogCanvas>();
		var row = Host.Prefab("HudLogRow", typeof(RectTransform), typeof(Image), typeof(HudLogRow)).GetComponent<HudLogRow>();
		row.Text = new GameObject("Text", typeof(RectTransform)).AddComponent<Text>();
		row.Text.transform.SetParent(row.transform);
		hud.HudLogRowPrefab = row;

		var reset = new GameObject("ResetScene").AddComponent<ResetScene>();
		reset.VersionText = new GameObject("VersionText", typeof(RectTransform)).AddComponent<Text>();
		reset.VersionText.text = "Oblerio";
	}
}
