/*
 * Builds mobile input actions from shared per-device buttons and Unity axes. Named actions and
 * axes are registered with AddAction and AddAxis after Awake has created the containers. Done then
 * has each button action look up or create the DeviceButton for every key, mouse button and
 * gamepad control it lists. Each frame Update refreshes all DeviceButtons first, then updates
 * every action. Actions also go into the static actions dictionary from PlayerInput, so name
 * lookups reach them from anywhere.
 */
using System.Collections.Generic;
using UnityEngine;

using InControl;


namespace Oblerio {
	/// <summary>
	/// Действие ввода для мобильных устройств
	/// </summary>
	public class MobilePlayerInputAction :PlayerInputAction{
		
		Mouse[]             mouse               = null;
		KeyCode[]           keyboard            = null;
		InputControlType[]  gamepad             = null;
		MobilePlayerInput   input               = null;
		
		/// <summary>
		/// Filled by Init and null until then, so Update must not run before Init.
		/// </summary>
		DeviceButton[]      buttons             = null;
		
		
		
		public MobilePlayerInputAction(Mouse[] mouse, KeyCode[] keyboard, InputControlType[] gamepad) {
			this.mouse                          = mouse;
			this.keyboard                       = keyboard;
			this.gamepad                        = gamepad;
		}
		
		/// <summary>
		/// Resolves every listed mouse button, key and gamepad control through input.GetButton, so
		/// an action sharing a key with another action gets the same DeviceButton instance.
		/// </summary>
		public void Init(MobilePlayerInput input) {
			this.input                          = input;
			
			List<DeviceButton> temp             = new List<DeviceButton>();
			
			if( mouse!=null ) {
				foreach( var btn in mouse ) {
					temp.Add((DeviceButton)this.input.GetButton(btn));
				}
			}
			
			if( keyboard!=null ) {
				foreach( var btn in keyboard ) {
					temp.Add((DeviceButton)this.input.GetButton(btn));
				}
			}
			
			if( gamepad!=null ) {
				foreach( var btn in gamepad ) {
					temp.Add((DeviceButton)this.input.GetButton(btn));
				}
			}
			
			buttons                             = temp.ToArray();
		}
		
		/// <summary>
		/// IsPressed is true if any of its buttons is pressed, and WasPressed if any went down this
		/// frame; an action with no buttons stays false for both.
		/// </summary>
		public override void Update () {
			IsPressed                           = false;
			WasPressed                          = false;
			
			foreach( var btn in buttons ) {
				IsPressed                       = IsPressed || btn.IsPressed;
				WasPressed                      = WasPressed || btn.WasPressed;
			}
		}
	}
	
	/// <summary>
	/// Действие ввода для мобильных устройств
	/// Ось
	/// </summary>
	public class MobilePlayerInputAxis :PlayerInputAction {
		string                              axis_name           = null;
		
		
		public MobilePlayerInputAxis(string axis_name) {
			this.axis_name                  = axis_name;
		}
		
		public override float Value {
			get {
				return Input.GetAxis(axis_name);
			}
		}
	}
}

namespace Oblerio {
	/// <summary>
	/// One key, mouse button or calibrated gamepad button, refreshed once a frame by
	/// MobilePlayerInput.
	/// </summary>
	public class DeviceButton {
		public bool IsPressed;
		public bool WasPressed;

		readonly System.Func<bool> read;

		public DeviceButton(System.Func<bool> read) {
			this.read = read;
		}

		public void Refresh() {
			bool pressed = read();
			// True only on the refresh where read flips from false to true: reads of false, true,
			// true give WasPressed false, true, false.
			WasPressed = pressed && !IsPressed;
			IsPressed = pressed;
		}
	}

	/// <summary>
	/// Mobile input: actions made of device buttons and axes read from Unity's Input. Each frame
	/// the buttons are refreshed first, then every action is updated.
	/// </summary>
	public class MobilePlayerInput :PlayerInput {
		Dictionary<string, DeviceButton> device_buttons;
		List<PlayerInputAction> input_actions;

		protected virtual void Awake() {
			device_buttons = new Dictionary<string, DeviceButton>();
			input_actions = new List<PlayerInputAction>();
		}

		protected void AddAction(string name, Mouse[] mouse, KeyCode[] keyboard, object touch, InputControlType[] gamepad) {
			var action = new MobilePlayerInputAction(mouse, keyboard, gamepad);
			// Dictionary.Add throws on a name that is already registered, and this dictionary is
			// static, shared by every PlayerInput instance.
			actions.Add(name, action);
			input_actions.Add(action);
		}

		protected void AddAxis(string name, string unity_axis) {
			var axis = new MobilePlayerInputAxis(unity_axis);
			actions.Add(name, axis);
			input_actions.Add(axis);
		}

		protected void Done() {
			foreach (var action in input_actions) {
				var mobile_action = action as MobilePlayerInputAction;
				if (mobile_action != null)
					mobile_action.Init(this);
			}
		}

		public DeviceButton GetButton(Mouse button) {
			// Only LeftButton maps to Unity mouse button 0; any other Mouse value reads button 1.
			int index = button == Mouse.LeftButton ? 0 : 1;
			return GetButton("mouse " + index, () => Input.GetMouseButton(index));
		}

		public DeviceButton GetButton(KeyCode key) {
			return GetButton(key.ToString(), () => Input.GetKey(key));
		}

		/// <summary>
		/// A gamepad control reads the key calibrated for it; without one it is never pressed.
		/// </summary>
		public DeviceButton GetButton(InputControlType control) {
			return GetButton(control.ToString(), () => {
				KeyCode key;
				// The current mapping is fetched on each refresh, so a change of mapping takes
				// effect on the next frame.
				return GamepadMapping.GetCurrentMapping().Buttons.TryGetValue(control, out key) && Input.GetKey(key);
			});
		}

		DeviceButton GetButton(string name, System.Func<bool> read) {
			DeviceButton button;
			// Buttons are cached by name; on a hit, the read delegate passed here is dropped and
			// the first one stays.
			if (!device_buttons.TryGetValue(name, out button)) {
				button = new DeviceButton(read);
				device_buttons.Add(name, button);
			}
			return button;
		}

		void Update() {
			// Buttons refresh before actions so that each action combines this frame's states; the
			// other order would lag one frame.
			foreach (var button in device_buttons.Values)
				button.Refresh();

			foreach (var action in input_actions)
				action.Update();
		}
	}
}
