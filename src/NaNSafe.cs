/*
 * A quaternion with any NaN component is swapped whole for the caller's fallback, while a Vector2
 * has only its NaN components set to zero.
 */
namespace Oblerio
{
	/// <summary>
	/// Keeps NaN out of rotations and input vectors.
	/// </summary>
	public static class NaNSafe
	{
		public static UnityEngine.Quaternion Quaternion(UnityEngine.Quaternion value, UnityEngine.Quaternion fallback)
		{
			if (float.IsNaN(value.x) || float.IsNaN(value.y) || float.IsNaN(value.z) || float.IsNaN(value.w))
				return fallback;
			return value;
		}

		public static UnityEngine.Vector2 Vector2(UnityEngine.Vector2 value)
		{
			if (float.IsNaN(value.x)) value.x = 0;
			if (float.IsNaN(value.y)) value.y = 0;
			return value;
		}
	}
}
