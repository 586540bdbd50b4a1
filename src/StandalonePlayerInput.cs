/*
 * Wraps InControl actions for standalone play. StandalonePlayerInputAction passes IsPressed and
 * WasPressed through from the wrapped action. Its Value adds the wrapped value to the Value of
 * each extra source given through AddSource.
 */
using System.Collections.Generic;
using UnityEngine;

using InControl;


namespace Oblerio {
	/// <summary>
	/// Ввод в standalone
	/// </summary>
	public class StandalonePlayerInput :PlayerInput {
		protected PlayerActions             action_set          = null;
	}
	
	
	/// <summary>
	/// Набор действий в игре
	/// </summary>
	public class PlayerActions :PlayerActionSet {
	}
	
	
	
	
	/// <summary>
	/// Действие ввода для standalone
	/// </summary>
	public class StandalonePlayerInputAction :PlayerInputAction {
		
		/// <summary>
		/// Typed as the shared InControl base so that one field holds either a button action or a
		/// one-axis action.
		/// </summary>
		public InputControlBase                     action              = null;

		public List<PlayerInputAction>              sources             = new List<PlayerInputAction>();
		
		public StandalonePlayerInputAction(PlayerAction action) {
			this.action                             = action;
		}
		
		public StandalonePlayerInputAction(PlayerOneAxisAction action) {
			this.action                             = action;
		}
		
		public override void AddSource(PlayerInputAction source) {
			sources.Add(source);
		}
		
		public override bool IsPressed {
			get {
				return action.IsPressed;
			}
		}
		
		public override bool WasPressed {
			get {
				return action.WasPressed;
			}
		}
		
		public override float Value {
			get {
				float temp          = action.Value;
				
				foreach( var i in sources ) {
					// Sources add up without clamping: a wrapped 0.5 with sources at 0.25 and 0.5
					// gives 1.25.
					temp           += i.Value;
				}
				
				return temp;
			}
		}
	}
}
