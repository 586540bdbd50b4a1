using System;
using UnityEngine;

namespace Oblerio
{
	/// <summary>
	/// A box that a hit breaks open; it leaves its point pickup in its place. Restore brings the
	/// box back intact and takes an uncollected point back to the pool.
	/// </summary>
	public class PointBox : MonoBehaviour, IHitHandler
	{
		public string PointPickupPrefabName;

		public event Action<PointBox, BasePickup> OnPickuped;

		BasePickup point;

		public bool ApplyHit(int source_id, HitSourceType source_type, Vector3 source, Vector3 direction, Vector3 hit_point, int amount)
		{
			gameObject.SetActive(false);

			// A box without a point (CollectRoom2 does not count it) only breaks.
			if (string.IsNullOrEmpty(PointPickupPrefabName))
				return true;

			point = (BasePickup)PoolManager.Pool(PointPickupPrefabName, transform.position, transform.rotation);
			point.OnPickuped += PointPickuped;
			return true;
		}

		void PointPickuped(BasePickup pickup)
		{
			pickup.OnPickuped -= PointPickuped;
			point = null;

			if (OnPickuped != null)
				OnPickuped(this, pickup);
		}

		public void Restore()
		{
			if (point != null)
			{
				point.OnPickuped -= PointPickuped;
				point.Release();
				point = null;
			}

			gameObject.SetActive(true);
		}
	}
}
