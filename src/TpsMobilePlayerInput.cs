/*
 * Sets up the mobile input singleton for the third-person game. A duplicate destroys itself, and
 * the survivor persists across scenes. It registers named actions with mouse, key and controller
 * bindings, adds four named axes, and finally calls Done.
 */
using UnityEngine;
using InControl;

namespace Oblerio
{
	public class TpsMobilePlayerInput : MobilePlayerInput
	{
		protected override void Awake()
		{
			base.Awake();
			// A copy returns here, so only the surviving object registers actions and axes.
			if (DestroyIfCopy())
				return;
			DontDestroyOnLoad(this.gameObject);

			// The action names match those in TpsPlayerActions, so code that reads actions by name
			// works with either input.
			AddAction("Run", null, new KeyCode[] { KeyCode.LeftShift }, null, new InputControlType[] { InputControlType.LeftStickButton });
			AddAction("Jump", null, new KeyCode[] { KeyCode.Space }, null, new InputControlType[] { InputControlType.Action1, InputControlType.LeftBumper });
			AddAction("Shoot", new Mouse[] { Mouse.LeftButton }, null, null, new InputControlType[] { InputControlType.Action3, InputControlType.RightTrigger });
			AddAction("Zoom", new Mouse[] { Mouse.RightButton }, null, null, new InputControlType[] { InputControlType.LeftTrigger });
			AddAction("SwitchWeapon", null, new KeyCode[] { KeyCode.Q }, null, new InputControlType[] { InputControlType.Action4, InputControlType.RightBumper });
			AddAction("Pause", null, new KeyCode[] { KeyCode.P }, null, new InputControlType[] { InputControlType.Start, InputControlType.Options });
			// Click shares the left mouse button with Shoot and the Space key with Jump, so one
			// press can fire two actions.
			AddAction("Click", new Mouse[] { Mouse.LeftButton }, new KeyCode[] { KeyCode.Space }, null, new InputControlType[] { InputControlType.Action1, InputControlType.Action3, InputControlType.LeftBumper });
			AddAction("Back", null, new KeyCode[] { KeyCode.Escape }, null, new InputControlType[] { InputControlType.Action2, InputControlType.Action4 });
			
			AddAxis("MoveHorizontal", "Horizontal");
			AddAxis("MoveVertical", "Vertical");
			// Look axes are bound by name to analog axes of the first joystick, while movement
			// uses the Horizontal and Vertical axes.
			AddAxis("LookHorizontal", "joystick 1 analog 2");
			AddAxis("LookVertical", "joystick 1 analog 3");

			// Called after every AddAction and AddAxis call.
			Done();
		}
	}
}
