/*
 * Keeps, per joystick name, the KeyCode bound to each InControl control type, stored as one JSON
 * object in PlayerPrefs. Mappings loads the table lazily on first use. GetCurrentMapping hands out
 * the live entry of the first listed joystick, creating it if absent, and edits persist only when
 * Save rewrites the whole table.
 */
using System;
using System.Collections.Generic;
using InControl;
using SimpleJSON;
using UnityEngine;

namespace Oblerio
{
	/// <summary>
	/// The calibrated keys of each gamepad, by joystick name, kept in PlayerPrefs.
	/// </summary>
	public class GamepadMapping
	{
		const string PREFS_KEY = "settings.input.gamepad.mapping";

		static Dictionary<string, GamepadMapping> mappings;

		public Dictionary<InputControlType, KeyCode> Buttons = new Dictionary<InputControlType, KeyCode>();

		static string CurrentJoy
		{
			get
			{
				var names = Input.GetJoystickNames();
				// With no joystick listed, the key is the empty string, so one shared entry
				// collects those edits.
				return names.Length > 0 ? names[0] : string.Empty;
			}
		}

		static Dictionary<string, GamepadMapping> Mappings
		{
			get
			{
				if (mappings == null)
					Load();
				return mappings;
			}
		}

		public static GamepadMapping GetCurrentMapping()
		{
			GamepadMapping map;
			if (!Mappings.TryGetValue(CurrentJoy, out map))
			{
				map = new GamepadMapping();
				Mappings[CurrentJoy] = map;
			}
			return map;
		}

		public static void ResetCurrentJoy()
		{
			Mappings.Remove(CurrentJoy);
		}

		public static void Save()
		{
			var data = new JSONClass();
			foreach (var joy in Mappings)
			{
				var buttons = new JSONClass();
				foreach (var button in joy.Value.Buttons)
					buttons[button.Key.ToString()] = button.Value.ToString();
				data[joy.Key] = buttons;
			}
			PlayerPrefs.SetString(PREFS_KEY, data.ToString());
			PlayerPrefs.Save();
		}

		static void Load()
		{
			mappings = new Dictionary<string, GamepadMapping>();
			var data = JSON.Parse(PlayerPrefs.GetString(PREFS_KEY)) as JSONClass;
			if (data == null)
				return;

			foreach (var joy in data.Dict)
			{
				var map = new GamepadMapping();
				// Enum.Parse throws for a name that is not a member of its enum; the entries read
				// before that stay in mappings, and Load is not retried.
				foreach (var button in joy.Value.AsObject.Dict)
					map.Buttons[(InputControlType)Enum.Parse(typeof(InputControlType), button.Key)] = (KeyCode)Enum.Parse(typeof(KeyCode), button.Value.Value);
				mappings[joy.Key] = map;
			}
		}
	}
}
