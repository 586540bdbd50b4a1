// The host of the engine stand-in: the only members beyond what the game's scripts call. It does the engine's
// part that a Unity player would: steps frames, resets the world (for tests), sets input, registers the assets the
// editor's database would hold, the scene builders and the build order, and holds the host settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Networking;

namespace UnityEngine
{
	public static class Host
	{
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly List<string> build_order = new List<string>();

		/// <summary>Seconds of one frame (unscaled).</summary>
		public static float FrameTime
		{
			get { return Time.frame_time; }
			set { Time.frame_time = value; }
		}

		public static string Version
		{
			get { return Application.version_value; }
			set { Application.version_value = value; }
		}

		public static RuntimePlatform Platform
		{
			get { return Application.platform_value; }
			set { Application.platform_value = value; }
		}

		public static bool VRDevicePresent
		{
			get { return VR.VRDevice.present; }
			set { VR.VRDevice.present = value; }
		}

		/// <summary>Loopback address the network hosts bind (another one, e.g. 127.0.0.2, for a second client).</summary>
		public static string NetworkAddress { get; set; } = "127.0.0.1";

		/// <summary>Folder of the text resources (src/Resources).</summary>
		public static string ResourcesFolder
		{
			get { return Resources.folder; }
			set { Resources.folder = value; }
		}

		/// <summary>File that PlayerPrefs.Save writes; setting it reads what an earlier run saved there.</summary>
		public static string PrefsFile
		{
			get { return PlayerPrefs.file; }
			set { PlayerPrefs.Load(value); }
		}

		public static bool QuitRequested
		{
			get { return Application.quit; }
		}

		static Host()
		{
			Resources.folder = FindResources();
		}

		static string FindResources()
		{
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				string path = Path.Combine(dir.FullName, "src", "Resources");
				if (Directory.Exists(path)) return path;
			}
			return null;
		}

		/// <summary>Destroys every object without messages and puts every engine setting and state back to its start.</summary>
		public static void Reset()
		{
			Engine.Reset();
			Time.Reset();
			Input.Reset();
			Physics.Reset();
			Random.Reset();
			NetworkTransport.Shutdown();
			PlayerPrefs.Load(null);
			Resources.assets.Clear();
			Resources.folder = FindResources();
			scenes.Clear();
			build_order.Clear();
			LayerMask.Reset();
			Application.quit = false;
			Application.platform_value = RuntimePlatform.LinuxPlayer;
			Application.version_value = "1.0";
			Application.ClearListeners();
			VR.VRDevice.present = false;
			NetworkAddress = "127.0.0.1";
			Screen.orientation = ScreenOrientation.LandscapeLeft;
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
		}

		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames && !Application.quit; i++) Engine.Frame();
		}

		/// <summary>
		/// Steps frames for the given seconds of unscaled time, or until the game quits; then sends OnApplicationQuit if it
		/// did. In real time each frame also waits out its length on the wall clock (what the game computes stays the same).
		/// </summary>
		public static void Run(float seconds, bool realTime = false)
		{
			for (float t = 0; t < seconds && !Application.quit; t += Time.frame_time)
			{
				Engine.Frame();
				if (realTime) System.Threading.Thread.Sleep((int)(Time.frame_time * 1000));
			}
			if (Application.quit) Engine.Broadcast("OnApplicationQuit");
		}

		public static void Pause(bool paused)
		{
			Engine.Broadcast("OnApplicationPause", paused);
		}

		public static void SetKey(KeyCode key, bool pressed)
		{
			Input.Set(key, pressed);
		}

		public static void SetMouseButton(int button, bool pressed)
		{
			Input.Set(KeyCode.Mouse0 + button, pressed);
		}

		public static void SetAxis(string name, float value)
		{
			Input.axes[name] = value;
		}

		public static void SetJoystickNames(params string[] names)
		{
			Input.joysticks = names;
		}

		/// <summary>A prefab: an asset object, outside the scene, whose components get no messages until instantiated.</summary>
		public static GameObject Prefab(string name, params Type[] components)
		{
			var go = new GameObject(name, components.Where(t => typeof(Transform).IsAssignableFrom(t)).ToArray());
			go.is_asset = true;
			foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) go.AddComponent(type);
			return go;
		}

		public static void RegisterAsset(string name, Object asset)
		{
			asset.name = asset.name ?? name;
			Resources.assets[name] = asset;
		}

		public static AudioClip Clip(string name, float seconds)
		{
			return new AudioClip(name, seconds);
		}

		/// <summary>An audio mixer asset, registered under its name.</summary>
		public static Audio.AudioMixer Mixer(string name)
		{
			var mixer = new Audio.AudioMixer { name = name };
			RegisterAsset(name, mixer);
			return mixer;
		}

		public static void SetTag(GameObject go, string tag)
		{
			go.tag_name = tag;
		}

		public static void SetLayerName(int layer, string name)
		{
			LayerMask.names[name] = layer;
		}

		public static void RegisterScene(string name, Action builder)
		{
			scenes[name] = builder;
		}

		public static void SetBuildOrder(params string[] names)
		{
			build_order.Clear();
			build_order.AddRange(names);
		}

		/// <summary>Loads a scene at once, as the player does for its first scene.</summary>
		public static void LoadScene(string name)
		{
			Engine.pending_scene = name;
			Engine.RunSceneLoad(true);
		}
	}
}
