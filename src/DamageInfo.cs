/*
 * Pairs the Transform a hit came from with the amount dealt.
 */
using UnityEngine;

namespace Oblerio
{
	public class DamageInfo
	{
		public Transform Source;
		public float Amount;

		public DamageInfo(Transform source, float amount)
		{
			Source = source;
			Amount = amount;
		}
	}
}
