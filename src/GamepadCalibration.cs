/*
 * Runs a gamepad setup on mobile builds, and in the editor when SkipInEditor is off, then moves to
 * the next scene. WaitGamepad polls the connected joysticks every second. It switches between a
 * connect view and a calibration view, and starts or stops CalibrateGamepad as pads appear or
 * vanish. Calibration asks for five buttons in turn and rejects any key already taken. If the
 * first press matches the stored mapping, that mapping is accepted at once. Start fills KeyCodes
 * before calibration reads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using InControl;

namespace Oblerio { 

	public class GamepadCalibration : MonoBehaviour
	{
		public Transform CalibrationVew;
		public Transform ConnectVew;
		public GamePadIcon GamePadIcon;
		public Image ButtonUsedWarningImage;
		public Text ButtonUsedWarningText;

		/// <summary>
		/// When true, running in the editor skips straight to the next scene.
		/// </summary>
		public bool SkipInEditor = true;

		// coroutine references
		private Coroutine CalibrateGamepadCoroutine;
		/// <summary>
		/// Kept so that a new used-key warning can stop the one still on screen.
		/// </summary>
		private Coroutine ShowButtonUsedWarningCoroutine;

		/// <summary>
		/// The keys scanned every frame while waiting for a press; the list is built once in Start.
		/// </summary>
		private KeyCode[] KeyCodes;


		/// <summary>
		/// Pairs an icon image with the control it stands for, so calibration can step through the
		/// controls in order.
		/// </summary>
		public class ButtonSetup
		{
			public Image Image;
			public InputControlType Controll;
		}


		void Start()
		{
			if (Application.isEditor)
			{
				if (SkipInEditor)
				{
					NextScene();
					return;
				}
			}
			else
			if (!Application.isMobilePlatform)
			{
				// Outside the editor, any platform that is not mobile skips calibration.
				NextScene();
				return;
			}

			InitKeyCodes();
			StartCoroutine(WaitGamepad());
		}

		// init list of keyboard codes for use in decetion
		private void InitKeyCodes()
		{
			// get all KeyCodes
			KeyCode[] all_keys = (KeyCode[])Enum.GetValues(typeof(KeyCode));
			List<KeyCode> list = new List<KeyCode>();

			// exclude Mouse buttons and Escape
			List<string> exclus = new List<string>();
			exclus.Add("Escape");
			exclus.Add("Mouse");

			// exclude Joystic keys
			for (int i = 0; i < 10; i++)
			{
				// Names are matched as substrings. Joystick0 to Joystick9 therefore drop numbered
				// pad keys such as Joystick1Button0, while the generic JoystickButton0-style keys
				// match none of the exclusions and stay in.
				exclus.Add("Joystick" + i);
			}

			// set key codes to list
			foreach (KeyCode code in all_keys)
			{
				bool keep = true;
				string name = code.ToString();
				foreach (string ex in exclus)
				{
					if (name.IndexOf(ex) > -1)
					{
						// A name match sets it false, so the key is left out.
						keep = false;
						break;
					}
				}

				if (keep)
				{
					list.Add(code);
				}
			}

			KeyCodes = list.ToArray();
		}

		IEnumerator WaitGamepad()
		{
			WaitForSeconds wait = new WaitForSeconds(1);
			// The loop ends once enabled goes false, which calibration sets before leaving the
			// scene.
			while (enabled)
			{
				string[] joystick_names = Input.GetJoystickNames();
				if (joystick_names.Length == 0)
				{
					// A pad vanished mid-calibration. The run is stopped and its progress is lost,
					// since all of it lives in the coroutine's locals.
					if (CalibrateGamepadCoroutine != null)
					{
						StopCoroutine(CalibrateGamepadCoroutine);
						CalibrateGamepadCoroutine = null; 
						AnalyticsApi.LogEvent(this.gameObject.name, "gamepad.disconnected");
						Debug.Log("Gamepad Disconnected");
					}

					ConnectVew.gameObject.SetActive(true);
					CalibrationVew.gameObject.SetActive(false);
				}
				else
				if (CalibrateGamepadCoroutine == null)
				{
					// A run starts only when none is going, so a pad that stays connected is
					// calibrated once per connection.
					ConnectVew.gameObject.SetActive(false);
					CalibrationVew.gameObject.SetActive(true);

					CalibrateGamepadCoroutine = StartCoroutine(CalibrateGamepad());
                    // Only the first reported joystick name is logged.
                    AnalyticsApi.LogEvent(this.gameObject.name, "gamepad.connected", "name", joystick_names[0]);
					Debug.Log("Gamepad Connected");
				}

				yield return wait;
			}
		}


		IEnumerator CalibrateGamepad()
		{
			// Every icon goes dark, and Action1 blinks as the first button to press.
			GamePadIcon.ResetColors(GamePadIcon.DarkColor);
			GamePadIcon.BlinkOn(GamePadIcon.Action1);

			ButtonSetup[] buttons = 
			{
				new ButtonSetup(){ Image = GamePadIcon.Action1, Controll = InputControlType.Action1 },
				new ButtonSetup(){ Image = GamePadIcon.Action2, Controll = InputControlType.Action2 },
				new ButtonSetup(){ Image = GamePadIcon.Action3, Controll = InputControlType.Action3 },
				new ButtonSetup(){ Image = GamePadIcon.Action4, Controll = InputControlType.Action4 },
				new ButtonSetup(){ Image = GamePadIcon.Start,   Controll = InputControlType.Start },
			};

			int image_index = 0;

			// map is the stored mapping; its entries are checked for duplicate keys before it is
			// used.
			GamepadMapping map = GamepadMapping.GetCurrentMapping();
			Dictionary<KeyCode, InputControlType> used_keys = new Dictionary<KeyCode, InputControlType>();

			// Holds the last multi-press pattern logged, so holding the same keys logs once
			// instead of every frame.
			string multi_key_pressed_pattern = string.Empty;


			ValidateMapping(map);


			while (enabled)
			{
				ButtonSetup button = buttons[image_index];

				// wait key pressed by user
				KeyCode pressed_key = KeyCode.None;
				KeyCode used_key = KeyCode.None;
				// Polls every frame until an unmapped key is pressed with no already-mapped key
				// pressed in the same frame. For example, pressing an earlier button together with
				// a new one is rejected.
				while (pressed_key == KeyCode.None || used_key != KeyCode.None)
				{
					pressed_key = KeyCode.None;
					used_key = KeyCode.None;

					List<string> all_pressed_keys = new List<string>();

					for (int i = 0; i < KeyCodes.Length; i++)
					{
						KeyCode key = KeyCodes[i];
						bool pressed = Input.GetKeyDown(key);
						if (pressed)
						{
							all_pressed_keys.Add(key.ToString());

							if (!used_keys.ContainsKey(key))
							{
								// If several new keys go down in one frame, the first one in
								// KeyCodes order is taken.
								if (pressed_key == KeyCode.None)
								{
									pressed_key = key;
								}
							}
							else
							{
								used_key = key;
							}
						}
					}

					// log multiply clicks
					if (all_pressed_keys.Count > 1)
					{
						string pressed_key_names = string.Join(" | ", all_pressed_keys.ToArray());
						string action_name = button.Controll.ToString();
						string pattern = action_name + " : " + pressed_key_names;

						if (pattern != multi_key_pressed_pattern)
						{
							multi_key_pressed_pattern = pattern;

							AnalyticsApi.LogEvent(this.gameObject.name, "button.multi", 
							                      "joy", GetJoystickNames(), 
							                      "keys", pressed_key_names,
							                      "action", action_name);
						}
					}

					// log button used once
					if (used_key != KeyCode.None)
					{
						AnalyticsApi.LogEvent(this.gameObject.name, "button.used", 
						                      "joy", GetJoystickNames(),
						                      "key", used_key.ToString(),
						                      "action", button.Controll.ToString(),
						                      "used", used_keys[used_key].ToString());
					
						// Restarts the warning so its two-second timer begins again from this
						// press.
						if (ShowButtonUsedWarningCoroutine != null)
						{
							StopCoroutine(ShowButtonUsedWarningCoroutine);
						}

						ShowButtonUsedWarningCoroutine = StartCoroutine(ShowButtonUsedWarning(buttons, used_keys[used_key]));
					}

					yield return null;
				}

                // if default mapping was accepted
				if (image_index == 0 && 
				    map.Buttons.ContainsKey(button.Controll) &&
				    map.Buttons[button.Controll] == pressed_key)
				{
					// The first press matches the stored Action1 key, so the whole stored mapping
					// is kept. Setting enabled to false also ends WaitGamepad's loop.
					enabled = false;
		 			NextScene();
					StopAllCoroutines();
					yield break;
				}

                // reset map and used_keys list after first key pressed
				if (image_index == 0)
				{
					// Any other first press means a new mapping, so the stored one is wiped before
					// recording starts.
					map.Buttons.Clear();
					used_keys.Clear();
				}

				// used_keys maps each pressed key to its control. Add cannot meet a duplicate key,
				// because the wait loop rejects keys that are already mapped.
				used_keys.Add(pressed_key, button.Controll);

				GamePadIcon.BlinkOff(button.Image);
				button.Image.color = GamePadIcon.DarkColor;

				image_index++;

				// The mapping is complete after the fifth button, Start.
				if (image_index == buttons.Length)
				{
					enabled = false;
					// The keys join the mapping only now, so one cut off by a disconnect is never taken
					// for a saved mapping.
					foreach (var used in used_keys)
						map.Buttons.Add(used.Value, used.Key);
					// The new mapping is saved and uploaded before the scene changes.
					GamepadMapping.Save();
					GamepadsApi.UploadMapping();
					NextScene();
					StopAllCoroutines();
					yield break;
				}
				else
				{
					GamePadIcon.BlinkOn(buttons[image_index].Image);
				}


				yield return null;
			}
		}

		// validate selected mapping for errors
		void ValidateMapping(GamepadMapping map)
		{
			// Collects the keys seen so far; a second action on the same key marks the mapping as
			// invalid.
			List<KeyCode> used_keys = new List<KeyCode>();
			bool problem_detected = false;

			foreach (InputControlType action in map.Buttons.Keys)
			{
				KeyCode key = map.Buttons[action];
				if (used_keys.Contains(key))
				{
					problem_detected = true;
					break;
				}

				used_keys.Add(key);
			}

			if (problem_detected)
			{
				AnalyticsApi.LogEvent(this.gameObject.name, "saved.mapping.invalid");
				// A cleared mapping has no Action1 entry, so the accept-stored check cannot pass
				// and a full calibration follows. For example, Action1 and Action2 both mapped to
				// JoystickButton0 triggers this.
				map.Buttons.Clear();
			}
		}


		IEnumerator ShowButtonUsedWarning(ButtonSetup[] buttons, InputControlType control)
		{
			ButtonUsedWarningImage.enabled = true;
			ButtonUsedWarningText.enabled = true;

			// Flashes red the icon of the control that already owns the pressed key.
			foreach (ButtonSetup btn in buttons)
			{
				if (btn.Controll == control)
				{
					StartCoroutine(ShowUsedButton(btn.Image));
				}
			}

			// The banner shows for two seconds; the red flash lasts one second.
			yield return new WaitForSeconds(2);

			ButtonUsedWarningImage.enabled = false;
			ButtonUsedWarningText.enabled = false;

			ShowButtonUsedWarningCoroutine = null;
		}


		IEnumerator ShowUsedButton(Image image)
		{
			image.color = Color.red;
			yield return new WaitForSeconds(1);
			image.color = GamePadIcon.DarkColor;
		}

		void NextScene()
		{
			Game.NextScene();
		}


		/// <summary>
		/// Joins the connected pad names with " / " for analytics, or returns [null] when none are
		/// reported.
		/// </summary>
		public static string GetJoystickNames()
		{
			string[] names = Input.GetJoystickNames();
			return names.Length > 0 ? string.Join(" / ", names) : "[null]";
		}
	}
}
