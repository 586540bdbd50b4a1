using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Oblerio;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test begins with a world reset: the engine stand-in's world and settings, the billing stand-in, and the game's
/// own static state (singletons, static events and registries), as a fresh start of the player would have them.
/// </summary>
public abstract class World : IDisposable
{
	protected readonly List<string> Log = new List<string>();
	protected readonly List<string> Exceptions = new List<string>();
	/// <summary>Tests of error paths where the game itself throws set this; otherwise an exception fails the test.</summary>
	protected bool ExceptionsExpected;

	protected World()
	{
		Host.Reset();
		OpenIAB.Reset();
		foreach (var type in typeof(GameSession).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
		{
			foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (f.IsLiteral || f.IsInitOnly) continue;
				if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || typeof(Delegate).IsAssignableFrom(f.FieldType))
					f.SetValue(null, null);
			}
		}
		PlayerInput.actions.Clear();
		Section.AllActive.Clear(); Section.AllVisible.Clear();
		typeof(MissionTimer).GetField("times", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		Cardboard.SDK = null;
		((IDictionary)typeof(EventBus).GetField("subsctibtions", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
		Config.Ready = false;
		Config.Data = null;
		SessionState.Data = new SimpleJSON.JSONClass();
		StoreManager.BillingReady = StoreManager.BillingSupported = false;
		typeof(GamepadMapping).GetField("mappings", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		typeof(VolumeSettings).GetField("current_volume_step", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Dictionary<string, int> { { "MusicVolume", 4 }, { "EffectsVolume", 4 } });
		typeof(TournamentSetup).GetField("team_id", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, RoomObjectID.None);
		Application.logMessageReceived += (condition, stack, type) =>
		{
			Log.Add(condition);
			if (type == LogType.Exception) Exceptions.Add(condition + "\n" + stack);
		};
	}

	public virtual void Dispose()
	{
		Host.Reset();
		if (!ExceptionsExpected) Assert.Empty(Exceptions);
	}

	/// <summary>Loads a scene whose objects the builder makes; they awake together when it returns.</summary>
	protected static void Scene(Action build, string name = "Test")
	{
		Host.RegisterScene(name, build);
		Host.LoadScene(name);
	}

	protected static T Make<T>(string name = null, Transform parent = null) where T : Component
	{
		var go = new GameObject(name ?? typeof(T).Name);
		if (parent != null) go.transform.SetParent(parent, false);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	/// <summary>Steps frames until the condition holds, for work that also waits on the wall clock (HTTP, UDP).</summary>
	protected static void StepUntil(Func<bool> condition, float seconds = 10)
	{
		var watch = Stopwatch.StartNew();
		while (!condition())
		{
			Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
			Host.Step();
			System.Threading.Thread.Sleep(1);
		}
	}

	/// <summary>Steps frames for the given seconds of game time.</summary>
	protected static void Wait(float seconds)
	{
		Host.Step((int)Math.Ceiling(seconds / Host.FrameTime));
	}

	/// <summary>Holds the key down for one frame, lets it go, then steps the frames after.</summary>
	protected static void Press(KeyCode key, int frames_after = 1)
	{
		Host.SetKey(key, true);
		Host.Step();
		Host.SetKey(key, false);
		Host.Step(frames_after);
	}
}
