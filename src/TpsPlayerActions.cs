/*
 * Builds the third-person action set for standalone input on InControl. Each named action gets
 * default mouse, key and controller bindings. It is also registered by name in PlayerInput.actions
 * through a StandalonePlayerInputAction wrapper. Directional actions are then joined in pairs into
 * one-axis actions for move and look, which are registered the same way. Other code reads actions
 * by name, as TakeScreenshot does with Screenshot.
 */
using InControl;

namespace Oblerio
{
	public class TpsPlayerActions : PlayerActions
	{
		StandalonePlayerInput input;

		public TpsPlayerActions(StandalonePlayerInput input) 
		{
			this.input = input;

			// create actions
			var Run = CreatePlayerAction("Run", null, new Key[] { Key.Shift }, null);
			var Jump = CreatePlayerAction("Jump", null, new Key[] { Key.Space }, new InputControlType[] { InputControlType.Action1, InputControlType.LeftBumper });
			var Shoot = CreatePlayerAction("Shoot", new Mouse[] { Mouse.LeftButton }, null, new InputControlType[] { InputControlType.Action3, InputControlType.RightTrigger });
			var Zoom = CreatePlayerAction("Zoom", new Mouse[] { Mouse.RightButton }, null, new InputControlType[] { InputControlType.LeftTrigger });
			var SwitchWeapon = CreatePlayerAction("SwitchWeapon", null, new Key[] { Key.Q }, new InputControlType[] { InputControlType.Action4, InputControlType.RightBumper });
			// Pause is bound to every menu-type button, so it can be reached from any of them.
			var Pause = CreatePlayerAction("Pause", null, new Key[] { Key.P }, new InputControlType[] { InputControlType.Start, InputControlType.Select, InputControlType.Share, InputControlType.Options, InputControlType.Home, InputControlType.Menu, InputControlType.Pause, InputControlType.System });
			var Click = CreatePlayerAction("Click", new Mouse[] { Mouse.LeftButton }, new Key[] { Key.Space }, new InputControlType[] { InputControlType.Action1, InputControlType.Action3, InputControlType.LeftBumper });
			var Back = CreatePlayerAction("Back", null, new Key[] { Key.Escape }, new InputControlType[] { InputControlType.Action2, InputControlType.Action4 });
			// Controller Action2 is bound to both Back and Screenshot, so one press triggers both
			// actions.
			var Screenshot = CreatePlayerAction("Screenshot", null, new Key[] { Key.PadEnter, Key.RightShift }, new InputControlType[] { InputControlType.Action2 });

			var MoveLeft = CreatePlayerAction("MoveLeft", null, new Key[] { Key.A, Key.LeftArrow }, new InputControlType[] { InputControlType.LeftStickLeft });
			var MoveRight = CreatePlayerAction("MoveRight", null, new Key[] { Key.D, Key.RightArrow }, new InputControlType[] { InputControlType.LeftStickRight });
			var MoveForward = CreatePlayerAction("MoveForward", null, new Key[] { Key.W, Key.UpArrow }, new InputControlType[] { InputControlType.LeftStickUp });
			var MoveBackward = CreatePlayerAction("MoveBackward", null, new Key[] { Key.S, Key.DownArrow }, new InputControlType[] { InputControlType.LeftStickDown });
			// The negative action comes first and the positive second: MoveLeft is the negative
			// side of MoveHorizontal, and MoveBackward the negative side of MoveVertical.
			var MoveHorizontal = CreatePlayerAction("MoveHorizontal", MoveLeft, MoveRight);
			var MoveVertical = CreatePlayerAction("MoveVertical", MoveBackward, MoveForward);

			// Look directions have no mouse or key bindings, only right-stick directions.
			var LookLeft = CreatePlayerAction("LookLeft", null, null, new InputControlType[] { InputControlType.RightStickLeft });
			var LookRight = CreatePlayerAction("LookRight", null, null, new InputControlType[] { InputControlType.RightStickRight });
			var LookForward = CreatePlayerAction("LookForward", null, null, new InputControlType[] { InputControlType.RightStickUp });
			var LookBackward = CreatePlayerAction("LookBackward", null, null, new InputControlType[] { InputControlType.RightStickDown });
			var LookHorizontal = CreatePlayerAction("LookHorizontal", LookLeft, LookRight);
			var LookVertical = CreatePlayerAction("LookVertical", LookBackward, LookForward);
		}

		/// <summary>
		/// Creates the action through PlayerActions and registers its wrapper under the same name.
		/// It then adds bindings in the order mouse, keys, controller. A null array is skipped, so
		/// an action can have bindings of a single kind.
		/// </summary>
		PlayerAction CreatePlayerAction(string name, Mouse[] mouse, Key[] keys, InputControlType[] control)
		{
			var action = CreatePlayerAction(name);

			var sp = new StandalonePlayerInputAction(action);
			// The wrapper is registered before any bindings are added, under the same name as the
			// action.
			PlayerInput.actions.Add(name, sp);

			if (mouse != null)
			{
				for (int i = 0; i < mouse.Length; i++)
					action.AddDefaultBinding(mouse[i]);
			}
			if (keys != null)
			{
				for (int i = 0; i < keys.Length; i++)
					action.AddDefaultBinding(keys[i]);
			}
			if (control != null)
			{
				for (int i = 0; i < control.Length; i++)
					action.AddDefaultBinding(control[i]);
			}

			return action;
		}

		/// <summary>
		/// Overload for an axis built from two existing actions; it registers the axis but adds no
		/// bindings of its own.
		/// </summary>
		InputControlBase CreatePlayerAction(string name, PlayerAction negative_action, PlayerAction positive_action)
		{
			var action = CreateOneAxisPlayerAction(negative_action, positive_action);

			var sp = new StandalonePlayerInputAction(action);
			PlayerInput.actions.Add(name, sp);

			return action;
		}
	}
}
