using System.Collections.Generic;
using UnityEngine;

namespace Oblerio {
	public abstract class PlayerInput :MonoBehaviour {
		
		public static Dictionary<string, PlayerInputAction> actions             = new Dictionary<string, PlayerInputAction>();
		
		/// <summary>
		/// Returns null, with a log line, when the name is not registered, so callers must check
		/// the result before using it.
		/// </summary>
		public static PlayerInputAction GetAction(string name) {
			if( actions.ContainsKey(name) ) {
				return actions[name];
			}
			
			Debug.Log("[PlayerInput.GetAction] no action: "+name);
			return null;
		}
		
		/// <summary>
		/// Reads the same dictionary as GetAction, so actions and axes share one set of names.
		/// </summary>
		public static PlayerInputAction GetAxis(string name) {
			if( actions.ContainsKey(name) ) {
				return actions[name];
			}
			
			Debug.Log("[PlayerInput.GetAxis] no axis: "+name);
			return null;
		}

		/// <summary>
		/// A scene that holds the input object, loaded again, brings a copy: the copy destroys its
		/// object and returns true, and the one kept from before stays with its actions.
		/// </summary>
		protected bool DestroyIfCopy() {
			if (FindObjectsOfType<PlayerInput>().Length <= 1)
				return false;
			Destroy(gameObject);
			return true;
		}
	}
}
