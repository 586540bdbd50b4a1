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
		
		DeviceButton[]      buttons             = null;
		
		
		
		public MobilePlayerInputAction(Mouse[] mouse, KeyCode[] keyboard, InputControlType[] gamepad) {
			this.mouse                          = mouse;
			this.keyboard                       = keyboard;
			this.gamepad                        = gamepad;
		}
		
		/// <summary>
		/// Must run before Update, because buttons stays null until this builds it. Null source
		/// arrays are skipped. Each cast expects GetButton to return a DeviceButton.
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
		/// Both flags are ORed over every bound button, so any one source counts. With no buttons,
		/// both stay false.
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
		
		/// <summary>
		/// Read from Unity's Input on every get. The inherited setter still exists, but values
		/// assigned to it never reach this getter.
		/// </summary>
		public override float Value {
			get {
				return Input.GetAxis(axis_name);
			}
		}
	}
}
