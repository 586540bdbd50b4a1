/*
 * Pooled object that schedules its own release Timeout seconds after every activation.
 */
using UnityEngine;

namespace Oblerio
{
	public class AutoReleasePoolItem : PoolItem
	{
		public float Timeout;

		public override void Activate()
		{
			base.Activate();
			AutoRelease(Timeout);
		}
	}
}
