// Stand-in for the InControl input library: player actions read their key, mouse and gamepad bindings through UnityEngine.Input, with one plain gamepad profile.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	/// <summary>Gamepad controls of the one plain profile (see Gamepad below).</summary>
	public enum InputControlType
	{
		Action1, Action2, Action3, Action4,
		LeftBumper, RightBumper,
		Select, Back, Start,
		LeftStickButton, RightStickButton,
		Home, System, Menu, Pause, Share, Options,
		LeftStickLeft, LeftStickRight, LeftStickUp, LeftStickDown,
		RightStickLeft, RightStickRight, RightStickUp, RightStickDown,
		LeftTrigger, RightTrigger
	}

	public enum Key
	{
		A, D, S, W, P, Q,
		UpArrow, DownArrow, LeftArrow, RightArrow,
		Space, Escape, Shift, RightShift, PadEnter
	}

	public enum Mouse
	{
		LeftButton, RightButton
	}

	/// <summary>
	/// The plain gamepad profile, Unity joystick inputs of the first pad.
	/// Buttons are KeyCode.JoystickButtonN: Action1 0, Action2 1, Action3 2, Action4 3, LeftBumper 4, RightBumper 5,
	/// Select and Back 6, Start 7, LeftStickButton 8, RightStickButton 9, Home 10, System 11, Menu 12, Pause 13,
	/// Share 14, Options 15.
	/// Analog controls read Input.GetAxisRaw: left stick "joystick 1 analog 0" (X, right positive) and
	/// "joystick 1 analog 1" (Y, up positive), right stick "joystick 1 analog 2" / "joystick 1 analog 3",
	/// LeftTrigger "joystick 1 analog 4", RightTrigger "joystick 1 analog 5". A direction control is the part of
	/// its axis on its side (0..1); a trigger is its axis clamped to 0..1.
	/// </summary>
	static class Gamepad
	{
		public static float Value(InputControlType control)
		{
			switch (control)
			{
				case InputControlType.Action1: return Button(0);
				case InputControlType.Action2: return Button(1);
				case InputControlType.Action3: return Button(2);
				case InputControlType.Action4: return Button(3);
				case InputControlType.LeftBumper: return Button(4);
				case InputControlType.RightBumper: return Button(5);
				case InputControlType.Select: return Button(6);
				case InputControlType.Back: return Button(6);
				case InputControlType.Start: return Button(7);
				case InputControlType.LeftStickButton: return Button(8);
				case InputControlType.RightStickButton: return Button(9);
				case InputControlType.Home: return Button(10);
				case InputControlType.System: return Button(11);
				case InputControlType.Menu: return Button(12);
				case InputControlType.Pause: return Button(13);
				case InputControlType.Share: return Button(14);
				case InputControlType.Options: return Button(15);
				case InputControlType.LeftStickLeft: return Side(0, -1);
				case InputControlType.LeftStickRight: return Side(0, 1);
				case InputControlType.LeftStickUp: return Side(1, 1);
				case InputControlType.LeftStickDown: return Side(1, -1);
				case InputControlType.RightStickLeft: return Side(2, -1);
				case InputControlType.RightStickRight: return Side(2, 1);
				case InputControlType.RightStickUp: return Side(3, 1);
				case InputControlType.RightStickDown: return Side(3, -1);
				case InputControlType.LeftTrigger: return Side(4, 1);
				case InputControlType.RightTrigger: return Side(5, 1);
			}
			return 0;
		}

		static float Button(int n)
		{
			return Input.GetKey(KeyCode.JoystickButton0 + n) ? 1 : 0;
		}

		static float Side(int analog, float sign)
		{
			float v = Input.GetAxisRaw("joystick 1 analog " + analog) * sign;
			return Math.Clamp(v, 0f, 1f);
		}
	}

	/// <summary>One binding of an action: a key, a mouse button or a gamepad control. 1 while held, else the analog value.</summary>
	class Binding
	{
		readonly Func<float> read;

		Binding(Func<float> read)
		{
			this.read = read;
		}

		public float Value
		{
			get { return read(); }
		}

		public static Binding Of(Key key)
		{
			if (key == Key.Shift)
				return new Binding(() => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 1 : 0);
			KeyCode code = KeyCodeOf(key);
			return new Binding(() => Input.GetKey(code) ? 1 : 0);
		}

		public static Binding Of(Mouse mouse)
		{
			int button = mouse == Mouse.LeftButton ? 0 : 1;
			return new Binding(() => Input.GetMouseButton(button) ? 1 : 0);
		}

		public static Binding Of(InputControlType control)
		{
			return new Binding(() => Gamepad.Value(control));
		}

		static KeyCode KeyCodeOf(Key key)
		{
			switch (key)
			{
				case Key.A: return KeyCode.A;
				case Key.D: return KeyCode.D;
				case Key.S: return KeyCode.S;
				case Key.W: return KeyCode.W;
				case Key.P: return KeyCode.P;
				case Key.Q: return KeyCode.Q;
				case Key.UpArrow: return KeyCode.UpArrow;
				case Key.DownArrow: return KeyCode.DownArrow;
				case Key.LeftArrow: return KeyCode.LeftArrow;
				case Key.RightArrow: return KeyCode.RightArrow;
				case Key.Space: return KeyCode.Space;
				case Key.Escape: return KeyCode.Escape;
				case Key.RightShift: return KeyCode.RightShift;
				case Key.PadEnter: return KeyCode.KeypadEnter;
			}
			return KeyCode.None;
		}
	}

	/// <summary>
	/// State of a control, updated once per frame (before any script runs): IsPressed when Value is over 0.5
	/// (by size), WasPressed only in the frame IsPressed went from false to true.
	/// </summary>
	public abstract class InputControlBase
	{
		float value;
		bool pressed;
		bool was_pressed;

		public bool IsPressed
		{
			get { return pressed; }
		}

		public bool WasPressed
		{
			get { return was_pressed; }
		}

		public float Value
		{
			get { return value; }
		}

		internal abstract float Read();

		internal void Update()
		{
			bool before = pressed;
			value = Read();
			pressed = Math.Abs(value) > 0.5f;
			was_pressed = pressed && !before;
		}
	}

	/// <summary>An action with bindings; its Value is the largest of its bindings' values.</summary>
	public class PlayerAction : InputControlBase
	{
		readonly List<Binding> bindings = new List<Binding>();

		internal PlayerAction()
		{
		}

		public void AddDefaultBinding(Key key)
		{
			bindings.Add(Binding.Of(key));
		}

		public void AddDefaultBinding(Mouse mouse)
		{
			bindings.Add(Binding.Of(mouse));
		}

		public void AddDefaultBinding(InputControlType control)
		{
			bindings.Add(Binding.Of(control));
		}

		internal override float Read()
		{
			float v = 0;
			foreach (var b in bindings) v = Math.Max(v, b.Value);
			return v;
		}
	}

	/// <summary>An axis from two actions: positive.Value - negative.Value, in -1..1.</summary>
	public class PlayerOneAxisAction : InputControlBase
	{
		readonly PlayerAction negative;
		readonly PlayerAction positive;

		internal PlayerOneAxisAction(PlayerAction negative, PlayerAction positive)
		{
			this.negative = negative;
			this.positive = positive;
		}

		internal override float Read()
		{
			float n = negative != null ? negative.Value : 0;
			float p = positive != null ? positive.Value : 0;
			return p - n;
		}
	}

	/// <summary>
	/// A set of actions. Every set ever created stays in a static list (the game keeps its actions in a static
	/// dictionary anyway) and all their actions update at the start of every engine frame, plain actions first,
	/// then one-axis actions from the fresh values.
	/// </summary>
	public class PlayerActionSet
	{
		static readonly List<PlayerActionSet> sets = new List<PlayerActionSet>();

		readonly List<PlayerAction> actions = new List<PlayerAction>();
		readonly List<PlayerOneAxisAction> axes = new List<PlayerOneAxisAction>();

		static PlayerActionSet()
		{
			Engine.before_update += UpdateAll;
		}

		public PlayerActionSet()
		{
			sets.Add(this);
		}

		public PlayerAction CreatePlayerAction(string name)
		{
			var action = new PlayerAction();
			actions.Add(action);
			return action;
		}

		public PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negative, PlayerAction positive)
		{
			var axis = new PlayerOneAxisAction(negative, positive);
			axes.Add(axis);
			return axis;
		}

		static void UpdateAll()
		{
			foreach (var set in sets)
				foreach (var action in set.actions) action.Update();
			foreach (var set in sets)
				foreach (var axis in set.axes) axis.Update();
		}
	}
}
