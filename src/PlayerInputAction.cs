/*
 * Base for game actions: settable virtual pressed flags and value, plus Update and AddSource hooks
 * that do nothing unless overridden.
 */
using UnityEngine;

using InControl;


namespace Oblerio {
	/// <summary>
	/// Игровое действие
	/// </summary>
	public abstract class PlayerInputAction {
		public virtual void Update() {	}
		public virtual bool IsPressed { get; set; }
		public virtual bool WasPressed { get; set; }
		public virtual float Value { get; set; }
		public virtual void AddSource(PlayerInputAction source) { }
	}
}
