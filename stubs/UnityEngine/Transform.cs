// Stand-in for Unity's Transform and RectTransform (UnityEngine): hierarchy and real local/world transform math.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform parent_transform;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 local_position = Vector3.zero;
		Quaternion local_rotation = Quaternion.identity;
		Vector3 local_scale = Vector3.one;

		public Vector3 localPosition
		{
			get { return local_position; }
			set { local_position = value; }
		}

		public Quaternion localRotation
		{
			get { return local_rotation; }
			set { local_rotation = value; }
		}

		public Vector3 localScale
		{
			get { return local_scale; }
			set { local_scale = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return local_rotation.eulerAngles; }
			set { local_rotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return parent_transform == null ? local_position : parent_transform.TransformPoint(local_position); }
			set { local_position = parent_transform == null ? value : parent_transform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parent_transform == null ? local_rotation : parent_transform.rotation * local_rotation; }
			set { local_rotation = parent_transform == null ? value : Quaternion.Inverse(parent_transform.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right
		{
			get { return rotation * new Vector3(1, 0, 0); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Transform parent
		{
			get { return parent_transform; }
			set { SetParent(value); }
		}

		public Transform root
		{
			get { return parent_transform == null ? this : parent_transform.root; }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Transform FindChild(string name)
		{
			Transform current = this;
			foreach (var part in name.Split('/'))
			{
				current = current.children.Find(c => c.gameObject.name == part);
				if (current == null) return null;
			}
			return current;
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == parent_transform) return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			bool was_active = gameObject.activeInHierarchy;
			if (parent_transform != null) parent_transform.children.Remove(this);
			parent_transform = parent;
			if (parent != null) parent.children.Add(this);
			// With worldPositionStays this stub restores only the world position and rotation and
			// keeps localScale as it was, unlike Unity, which also adjusts localScale so that the
			// world scale is kept under the new parent.
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
			}
			Engine.Reparented(gameObject, was_active);
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = local_position + local_rotation * Vector3.Scale(local_scale, position);
			return parent_transform == null ? p : parent_transform.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = parent_transform == null ? position : parent_transform.InverseTransformPoint(position);
			p = Quaternion.Inverse(local_rotation) * (p - local_position);
			return new Vector3(Div(p.x, local_scale.x), Div(p.y, local_scale.y), Div(p.z, local_scale.z));
		}

		static float Div(float a, float b)
		{
			return b == 0 ? 0 : a / b;
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			return TransformPoint(vector) - TransformPoint(Vector3.zero);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public void Rotate(Vector3 eulerAngles)
		{
			local_rotation = local_rotation * Quaternion.Euler(eulerAngles);
		}
	}

	public sealed class RectTransform : Transform
	{
		/// <summary>
		/// The rect is a fixed 100 by 30 rectangle at the origin that nothing in this stub ever
		/// changes, unlike Unity, where rect follows the RectTransform's anchors, pivot and size.
		/// </summary>
		internal Rect rect_value = new Rect(0, 0, 100, 30);

		public Rect rect
		{
			get { return rect_value; }
		}
	}
}
