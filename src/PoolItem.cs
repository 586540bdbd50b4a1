/*
 * Base for objects that PoolManager reuses. Activation shows the object and marks it busy, and
 * release hides it and marks it free. A delayed Invoke can release it automatically. Subclasses
 * extend Activate, and ActivateFirstTime gives them one-time setup.
 */
using System;
using UnityEngine;

namespace Oblerio
{
	public class PoolItem : MonoBehaviour
	{
		bool is_active;
		/// <summary>
		/// Set to false on the first Activate, so ActivateFirstTime runs once per object lifetime,
		/// after it has been made active.
		/// </summary>
		bool is_first_time = true;

		public bool IsActive
		{
			get { return this.is_active; }
		}

		public void SetTransform(Vector3 pos, Quaternion rot)
		{
			this.transform.position = pos;
			this.transform.rotation = rot;
		}

		public void AutoRelease(float delay)
		{
			Invoke("Release", delay);
		}

		public virtual void Activate()
		{
			this.is_active = true;
			this.gameObject.SetActive(true);

			if (is_first_time)
			{
				is_first_time = false;
				ActivateFirstTime();
			}
		}

		public void Activate(Vector3 pos, Quaternion rot)
		{
			SetTransform(pos, rot);
			Activate();
		}

		protected virtual void ActivateFirstTime()
		{
			
		}

		public virtual void Release()
		{
			try
			{
				this.is_active = false;
				// Cancelling any pending auto-release stops an older timer from hiding the object
				// after it has been released and reused.
				this.CancelInvoke("Release");
				this.gameObject.SetActive(false);
			}
			catch(Exception e)
			{ }
		}
	}
}
