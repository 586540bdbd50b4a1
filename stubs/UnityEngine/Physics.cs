// Stand-in for Unity's physics (UnityEngine): box/sphere/capsule colliders, raycasts and sphere casts, rigidbodies integrated in the fixed step, trigger and collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5,
	}

	/// <summary>A collider in world space: an oriented box, or a segment swept by a radius (a sphere when a == b).</summary>
	internal struct Shape
	{
		public bool box;
		public Vector3 center;
		public Quaternion rot;
		public Vector3 half;
		public Vector3 a, b;
		public float radius;

		public void Translate(Vector3 delta)
		{
			center += delta;
			a += delta;
			b += delta;
		}

		public Bounds Bounds()
		{
			if (box)
			{
				Vector3 x = rot * new Vector3(half.x, 0, 0), y = rot * new Vector3(0, half.y, 0), z = rot * new Vector3(0, 0, half.z);
				var ext = new Vector3(
					Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x),
					Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y),
					Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
				return new Bounds(center, ext * 2);
			}
			var lo = new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)) - Vector3.one * radius;
			var hi = new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)) + Vector3.one * radius;
			return new Bounds((lo + hi) * 0.5f, hi - lo);
		}
	}

	public abstract class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		/// <summary>World-space bounds; empty when the collider is disabled or its object inactive, as in Unity.</summary>
		public Bounds bounds
		{
			get
			{
				if (!enabled || !game_object.activeInHierarchy) return new Bounds(Vector3.zero, Vector3.zero);
				return World().Bounds();
			}
		}

		internal abstract Shape World();

		internal static Vector3 WorldScale(Transform t)
		{
			Vector3 s = Vector3.one;
			for (; t != null; t = t.parent_transform) s = Vector3.Scale(s, t.localScale);
			return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
		}

		/// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
		internal Rigidbody Attached()
		{
			for (Transform t = game_object.transform; t != null; t = t.parent_transform)
			{
				var rb = t.gameObject.GetComponent<Rigidbody>();
				if (rb != null) return rb;
			}
			return null;
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;

		internal override Shape World()
		{
			Transform t = transform;
			Vector3 s = WorldScale(t);
			Vector3 h = Vector3.Scale(size, s) * 0.5f;
			return new Shape
			{
				box = true,
				center = t.TransformPoint(center),
				rot = t.rotation,
				half = new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z)),
			};
		}
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;

		internal override Shape World()
		{
			Transform t = transform;
			Vector3 s = WorldScale(t);
			Vector3 c = t.TransformPoint(center);
			return new Shape { center = c, a = c, b = c, radius = Math.Abs(radius) * Math.Max(s.x, Math.Max(s.y, s.z)) };
		}
	}

	/// <summary>A capsule along the local Y axis.</summary>
	public sealed class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2;

		internal override Shape World()
		{
			Transform t = transform;
			Vector3 s = WorldScale(t);
			Vector3 c = t.TransformPoint(center);
			float r = Math.Abs(radius) * Math.Max(s.x, s.z);
			float half = Math.Max(0, Math.Abs(height) * s.y * 0.5f - r);
			Vector3 up = t.rotation * Vector3.up;
			return new Shape { center = c, a = c - up * half, b = c + up * half, radius = r };
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
	}

	public class Collision
	{
		internal Collision(Collider other, ContactPoint[] contacts)
		{
			collider = other;
			this.contacts = contacts;
		}

		/// <summary>The other collider.</summary>
		public Collider collider { get; }

		public GameObject gameObject
		{
			get { return collider.game_object; }
		}

		/// <summary>Normals point from the other collider towards the one receiving the message.</summary>
		public ContactPoint[] contacts { get; }
	}

	/// <summary>Mass 1 and unit inertia; forces are gathered and applied in the next fixed step.</summary>
	public sealed class Rigidbody : Component
	{
		/// <summary>
		/// These are fixed in this stub. In Unity, 0.05 is only the default of angularDrag and 7
		/// the default of maxAngularVelocity, and scripts can change both.
		/// </summary>
		internal const float AngularDrag = 0.05f, MaxAngularVelocity = 7;
		internal Vector3 linear, angular;
		internal Vector3 accel, delta_v, torque, delta_w;
		internal Vector3? move_position;
		internal Quaternion? move_rotation;
		/// <summary>
		/// Only Sleep sets this in this stub, and any nonzero force, torque or velocity, or a move,
		/// clears it. Unity also puts a body to sleep by itself once its motion stays below the
		/// sleep threshold.
		/// </summary>
		internal bool asleep;

		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float drag { get; set; }

		public Vector3 velocity
		{
			get { return linear; }
			set
			{
				linear = value;
				Wake(value);
			}
		}

		/// <summary>Radians per second, in world space.</summary>
		public Vector3 angularVelocity
		{
			get { return angular; }
			set
			{
				angular = value;
				Wake(value);
			}
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		void Wake(Vector3 v)
		{
			if (v.sqrMagnitude > 0) asleep = false;
		}

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration) accel += force;
			else delta_v += force;
			Wake(force);
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			AddForce(force, mode);
			// The lever arm is measured from the transform's position here. Unity measures it from
			// the body's centre of mass, which it derives from the colliders and which need not
			// lie at the pivot.
			Vector3 t = Vector3.Cross(position - transform.position, force);
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration) torque += t;
			else delta_w += t;
		}

		public void AddTorque(float x, float y, float z)
		{
			var t = new Vector3(x, y, z);
			torque += t;
			Wake(t);
		}

		/// <summary>Applied in the next physics step.</summary>
		public void MovePosition(Vector3 position)
		{
			move_position = position;
			asleep = false;
		}

		/// <summary>Applied in the next physics step.</summary>
		public void MoveRotation(Quaternion rot)
		{
			move_rotation = rot;
			asleep = false;
		}

		public void Sleep()
		{
			asleep = true;
			linear = angular = accel = delta_v = torque = delta_w = Vector3.zero;
		}

		public void WakeUp()
		{
			asleep = false;
		}

		internal bool Dynamic
		{
			get { return !isKinematic && !asleep; }
		}

		internal void Integrate(float dt)
		{
			if (Dynamic)
			{
				linear += accel * dt + delta_v;
				if (useGravity) linear += Physics.gravity * dt;
				linear *= Math.Max(0, 1 - drag * dt);
				angular += torque * dt + delta_w;
				angular *= Math.Max(0, 1 - AngularDrag * dt);
				if (angular.magnitude > MaxAngularVelocity) angular = angular.normalized * MaxAngularVelocity;
				Transform t = transform;
				t.position = t.position + linear * dt;
				float turn = angular.magnitude * dt;
				if (turn > 0) t.rotation = Quaternion.AngleAxis(turn * Mathf.Rad2Deg, angular) * t.rotation;
			}
			accel = delta_v = torque = delta_w = Vector3.zero;
			if (move_position.HasValue)
			{
				if (isKinematic && dt > 0) linear = (move_position.Value - transform.position) / dt;
				transform.position = move_position.Value;
				move_position = null;
			}
			if (move_rotation.HasValue)
			{
				transform.rotation = move_rotation.Value;
				move_rotation = null;
			}
		}
	}

	public static class Physics
	{
		internal const int DefaultRaycastLayers = ~(1 << 2), AllLayers = ~0;
		// Colliders closer than this count as touching for the enter/exit messages (Unity's default contact offset).
		internal const float ContactOffset = 0.01f;
		const int ResolvePasses = 4;

		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

		sealed class Pair
		{
			public Collider a, b;
			public Rigidbody rb_a, rb_b;
			public bool trigger;
			public Vector3 point, normal;
		}

		sealed class Entry
		{
			public Collider collider;
			public Rigidbody body;
			public Shape shape;
			public Bounds bounds;
		}

		static List<Pair> touching = new List<Pair>();

		internal static void Reset()
		{
			gravity = new Vector3(0, -9.81f, 0);
			touching = new List<Pair>();
		}

		// ---- queries ----

		public static bool Raycast(Vector3 origin, Vector3 direction)
		{
			return Raycast(origin, direction, out _, float.PositiveInfinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
		{
			return Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Nearest(Cast(origin, 0, direction, maxDistance, layerMask), out hitInfo);
		}

		/// <summary>Every collider on the ray, nearest first.</summary>
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
		{
			// Unity promises no order for the results of RaycastAll, while the sort in Cast
			// returns them nearest first here.
			return Cast(origin, 0, direction, maxDistance, DefaultRaycastLayers).ToArray();
		}

		/// <summary>Colliders the sphere already overlaps at the origin are not hit, as in Unity.</summary>
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Nearest(Cast(origin, Math.Max(0, radius), direction, maxDistance, layerMask), out hitInfo);
		}

		/// <summary>Every layer, as Unity's default for this query.</summary>
		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			var found = new List<Collider>();
			foreach (var c in Colliders())
			{
				// Trigger colliders are always skipped here. Unity includes them by default,
				// because Physics.queriesHitTriggers starts out true.
				if (c.isTrigger) continue;
				if (SignedDistance(c.World(), position) <= radius) found.Add(c);
			}
			return found.ToArray();
		}

		static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
		{
			hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
			return hits.Count > 0;
		}

		static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			if (dir.sqrMagnitude == 0 || maxDistance < 0) return hits;
			foreach (var c in Colliders())
			{
				// Triggers never stop a ray or sphere cast in this stub. In Unity, casts hit them
				// by default, because Physics.queriesHitTriggers starts out true.
				if (c.isTrigger || (layerMask & (1 << c.game_object.layer)) == 0) continue;
				Shape s = c.World();
				// A cast that starts inside (or, for a sphere, overlapping) a collider does not hit it.
				if (SignedDistance(s, origin) < radius) continue;
				if (!Sweep(s, origin, dir, radius, out float t, out Vector3 n) || t > maxDistance) continue;
				hits.Add(new RaycastHit { point = origin + dir * t - n * radius, normal = n, distance = t, collider = c });
			}
			hits.Sort((x, y) => x.distance.CompareTo(y.distance));
			return hits;
		}

		/// <summary>Enabled colliders of active objects in the scene.</summary>
		static List<Collider> Colliders()
		{
			var list = new List<Collider>();
			foreach (var go in Engine.objects.ToArray())
			{
				if (!go.InScene || !go.activeInHierarchy) continue;
				foreach (var c in go.components)
				{
					if (c is Collider col && !col.destroyed && col.enabled) list.Add(col);
				}
			}
			return list;
		}

		// ---- geometry ----

		static Vector3 Abs(Vector3 v)
		{
			return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
		}

		static float Get(Vector3 v, int i)
		{
			return i == 0 ? v.x : i == 1 ? v.y : v.z;
		}

		static Vector3 Axis(int i, float length)
		{
			return i == 0 ? new Vector3(length, 0, 0) : i == 1 ? new Vector3(0, length, 0) : new Vector3(0, 0, length);
		}

		static Vector3 Clamp(Vector3 p, Vector3 half)
		{
			return new Vector3(Mathf.Clamp(p.x, -half.x, half.x), Mathf.Clamp(p.y, -half.y, half.y), Mathf.Clamp(p.z, -half.z, half.z));
		}

		static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
		{
			Vector3 d = b - a;
			float len2 = d.sqrMagnitude;
			if (len2 < 1e-12f) return a;
			return a + d * Mathf.Clamp01(Vector3.Dot(p - a, d) / len2);
		}

		/// <summary>Signed distance of a point in a box's frame to the box (negative inside), with the outward normal and the nearest surface point.</summary>
		static float BoxDistance(Vector3 p, Vector3 half, out Vector3 normal, out Vector3 surface)
		{
			Vector3 q = Abs(p) - half;
			if (q.x > 0 || q.y > 0 || q.z > 0)
			{
				surface = Clamp(p, half);
				Vector3 d = p - surface;
				float dist = d.magnitude;
				normal = dist > 1e-9f ? d / dist : Vector3.up;
				return dist;
			}
			int k = q.x >= q.y && q.x >= q.z ? 0 : q.y >= q.z ? 1 : 2;
			float sign = Get(p, k) < 0 ? -1 : 1;
			normal = Axis(k, sign);
			surface = p;
			if (k == 0) surface.x = sign * half.x;
			else if (k == 1) surface.y = sign * half.y;
			else surface.z = sign * half.z;
			return Get(q, k);
		}

		static float SignedDistance(Shape s, Vector3 p)
		{
			if (s.box) return BoxDistance(Quaternion.Inverse(s.rot) * (p - s.center), s.half, out _, out _);
			return (p - ClosestOnSegment(p, s.a, s.b)).magnitude - s.radius;
		}

		/// <summary>Entry of a ray into a sphere; false if missed or behind.</summary>
		static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
		{
			t = 0;
			Vector3 m = o - c;
			float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r;
			if (cc > 0 && b > 0) return false;
			float disc = b * b - cc;
			if (disc < 0) return false;
			t = -b - (float)Math.Sqrt(disc);
			if (t < 0)
			{
				if (t < -1e-4f) return false;
				t = 0;
			}
			return true;
		}

		/// <summary>Entry of a ray into a capsule (segment a-b, radius r), with the outward normal there.</summary>
		static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 normal)
		{
			t = float.PositiveInfinity;
			normal = Vector3.up;
			if (r <= 0) return false;
			if (RaySphere(o, d, a, r, out float ta) && ta < t) t = ta;
			if (RaySphere(o, d, b, r, out float tb) && tb < t) t = tb;
			Vector3 axis = b - a;
			float len = axis.magnitude;
			if (len > 1e-6f)
			{
				Vector3 u = axis / len, m = o - a;
				Vector3 dp = d - u * Vector3.Dot(d, u), mp = m - u * Vector3.Dot(m, u);
				float qa = dp.sqrMagnitude;
				if (qa > 1e-12f)
				{
					float qb = 2 * Vector3.Dot(mp, dp), qc = mp.sqrMagnitude - r * r;
					float disc = qb * qb - 4 * qa * qc;
					if (disc >= 0)
					{
						float tl = (-qb - (float)Math.Sqrt(disc)) / (2 * qa);
						float along = Vector3.Dot(m + d * tl, u);
						if (tl >= 0 && along >= 0 && along <= len && tl < t) t = tl;
					}
				}
			}
			if (float.IsPositiveInfinity(t)) return false;
			Vector3 p = o + d * t;
			normal = (p - ClosestOnSegment(p, a, b)).normalized;
			return true;
		}

		/// <summary>Entry of a ray into a box centred at the origin of its frame, with the face normal.</summary>
		static bool RayBox(Vector3 o, Vector3 d, Vector3 half, out float t, out Vector3 normal)
		{
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			float sign = 1;
			t = 0;
			normal = Vector3.up;
			for (int i = 0; i < 3; i++)
			{
				float oi = Get(o, i), di = Get(d, i), hi = Get(half, i);
				if (Math.Abs(di) < 1e-12f)
				{
					if (Math.Abs(oi) > hi) return false;
					continue;
				}
				float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
				float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
				if (near > tmin)
				{
					tmin = near;
					axis = i;
					sign = di > 0 ? -1 : 1;
				}
				tmax = Math.Min(tmax, far);
			}
			if (axis < 0 || tmin > tmax || tmax < 0) return false;
			if (tmin < 0)
			{
				if (tmin < -1e-4f) return false;
				tmin = 0;
			}
			t = tmin;
			normal = Axis(axis, sign);
			return true;
		}

		/// <summary>
		/// Sweeps a sphere of the given radius (0: a ray) from o along the unit direction d; t is the distance travelled at
		/// first touch and normal the shape's outward normal there. The caller has made sure the start is outside.
		/// </summary>
		static bool Sweep(Shape s, Vector3 o, Vector3 d, float radius, out float t, out Vector3 normal)
		{
			if (!s.box) return RayCapsule(o, d, s.a, s.b, s.radius + radius, out t, out normal);
			// A box grown by the radius: three slabs each grown along one axis, and a capsule along every edge.
			Quaternion inv = Quaternion.Inverse(s.rot);
			Vector3 lo = inv * (o - s.center), ld = inv * d;
			t = float.PositiveInfinity;
			normal = Vector3.up;
			for (int k = 0; k < (radius > 0 ? 3 : 1); k++)
			{
				if (RayBox(lo, ld, s.half + Axis(k, radius), out float tk, out Vector3 nk) && tk < t)
				{
					t = tk;
					normal = nk;
				}
			}
			if (radius > 0)
			{
				for (int k = 0; k < 3; k++)
				{
					int i = (k + 1) % 3, j = (k + 2) % 3;
					for (int corner = 0; corner < 4; corner++)
					{
						Vector3 off = Axis(i, (corner & 1) == 0 ? -Get(s.half, i) : Get(s.half, i)) + Axis(j, (corner & 2) == 0 ? -Get(s.half, j) : Get(s.half, j));
						Vector3 ea = off - Axis(k, Get(s.half, k)), eb = off + Axis(k, Get(s.half, k));
						if (RayCapsule(lo, ld, ea, eb, radius, out float tk, out Vector3 nk) && tk < t)
						{
							t = tk;
							normal = nk;
						}
					}
				}
			}
			if (float.IsPositiveInfinity(t)) return false;
			normal = s.rot * normal;
			return true;
		}

		static void ClosestSegments(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
		{
			const float eps = 1e-10f;
			Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
			float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r);
			float s, t;
			if (a <= eps && e <= eps)
			{
				s = t = 0;
			}
			else if (a <= eps)
			{
				s = 0;
				t = Mathf.Clamp01(f / e);
			}
			else
			{
				float c = Vector3.Dot(d1, r);
				if (e <= eps)
				{
					t = 0;
					s = Mathf.Clamp01(-c / a);
				}
				else
				{
					float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
					s = denom > eps ? Mathf.Clamp01((b * f - c * e) / denom) : 0;
					t = (b * s + f) / e;
					if (t < 0)
					{
						t = 0;
						s = Mathf.Clamp01(-c / a);
					}
					else if (t > 1)
					{
						t = 1;
						s = Mathf.Clamp01((b - c) / a);
					}
				}
			}
			c1 = p1 + d1 * s;
			c2 = p2 + d2 * t;
		}

		/// <summary>
		/// Signed separation of two shapes (negative: depth of overlap), the normal pointing from b towards a (the way to
		/// push a out of b) and a point of contact on b.
		/// </summary>
		static float Separation(Shape a, Shape b, out Vector3 normal, out Vector3 point)
		{
			if (!a.box && !b.box)
			{
				ClosestSegments(a.a, a.b, b.a, b.b, out Vector3 ca, out Vector3 cb);
				Vector3 d = ca - cb;
				float dist = d.magnitude;
				normal = dist > 1e-6f ? d / dist : Vector3.up;
				point = cb + normal * b.radius;
				return dist - a.radius - b.radius;
			}
			if (!a.box) return RoundBox(a, b, out normal, out point);
			if (!b.box)
			{
				float sep = RoundBox(b, a, out Vector3 n, out Vector3 on_a);
				normal = -n;
				point = ClosestOnSegment(on_a, b.a, b.b) + normal * b.radius;
				return sep;
			}
			return BoxBox(a, b, out normal, out point);
		}

		/// <summary>A round shape against a box: the normal points from the box to the round shape; the point is on the box.</summary>
		static float RoundBox(Shape round, Shape box, out Vector3 normal, out Vector3 point)
		{
			Quaternion inv = Quaternion.Inverse(box.rot);
			Vector3 la = inv * (round.a - box.center), lb = inv * (round.b - box.center);
			float lo = 0, hi = 1;
			if ((lb - la).sqrMagnitude > 1e-12f)
			{
				// The signed distance to a convex shape is convex along the segment: a ternary search finds its minimum.
				for (int i = 0; i < 60; i++)
				{
					float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
					float f1 = BoxDistance(la + (lb - la) * m1, box.half, out _, out _);
					float f2 = BoxDistance(la + (lb - la) * m2, box.half, out _, out _);
					if (f1 <= f2) hi = m2;
					else lo = m1;
				}
			}
			Vector3 p = la + (lb - la) * ((lo + hi) * 0.5f);
			float dist = BoxDistance(p, box.half, out Vector3 n, out Vector3 surface);
			normal = box.rot * n;
			point = box.center + box.rot * surface;
			return dist - round.radius;
		}

		static Vector3[] Corners(Shape s)
		{
			var list = new Vector3[8];
			for (int i = 0; i < 8; i++)
			{
				var local = new Vector3((i & 1) == 0 ? -s.half.x : s.half.x, (i & 2) == 0 ? -s.half.y : s.half.y, (i & 4) == 0 ? -s.half.z : s.half.z);
				list[i] = s.center + s.rot * local;
			}
			return list;
		}

		/// <summary>Separating axes: the least deep axis gives the normal (face axes preferred on ties).</summary>
		static float BoxBox(Shape a, Shape b, out Vector3 normal, out Vector3 point)
		{
			var axes_a = new[] { a.rot * new Vector3(1, 0, 0), a.rot * Vector3.up, a.rot * Vector3.forward };
			var axes_b = new[] { b.rot * new Vector3(1, 0, 0), b.rot * Vector3.up, b.rot * Vector3.forward };
			var candidates = new List<Vector3>(15);
			candidates.AddRange(axes_a);
			candidates.AddRange(axes_b);
			foreach (var x in axes_a)
			{
				foreach (var y in axes_b)
				{
					Vector3 c = Vector3.Cross(x, y);
					if (c.sqrMagnitude > 1e-6f) candidates.Add(c.normalized);
				}
			}
			Vector3 d = a.center - b.center;
			float best = float.NegativeInfinity;
			normal = Vector3.up;
			for (int i = 0; i < candidates.Count; i++)
			{
				Vector3 l = candidates[i];
				float ra = 0, rb = 0;
				for (int k = 0; k < 3; k++)
				{
					ra += Get(a.half, k) * Math.Abs(Vector3.Dot(axes_a[k], l));
					rb += Get(b.half, k) * Math.Abs(Vector3.Dot(axes_b[k], l));
				}
				float proj = Vector3.Dot(d, l);
				float sep = Math.Abs(proj) - ra - rb;
				if (sep > best + (i < 6 ? 0 : 1e-4f))
				{
					best = sep;
					normal = proj < 0 ? -l : l;
				}
			}
			// The contact point: the smaller box's corners deepest towards the other, averaged, then brought onto the other.
			bool from_a = a.half.x * a.half.y * a.half.z <= b.half.x * b.half.y * b.half.z;
			Shape src = from_a ? a : b, dst = from_a ? b : a;
			Vector3 towards = from_a ? -normal : normal;
			Vector3[] corners = Corners(src);
			float deepest = float.NegativeInfinity;
			foreach (var c in corners) deepest = Math.Max(deepest, Vector3.Dot(c, towards));
			Vector3 sum = Vector3.zero;
			int count = 0;
			float size = src.half.magnitude;
			foreach (var c in corners)
			{
				if (Vector3.Dot(c, towards) >= deepest - 1e-3f * Math.Max(size, 1e-3f))
				{
					sum += c;
					count++;
				}
			}
			Vector3 local = Quaternion.Inverse(dst.rot) * (sum / count - dst.center);
			point = dst.center + dst.rot * Clamp(local, dst.half);
			return best;
		}

		// ---- the fixed step ----

		static bool Usable(GameObject go)
		{
			return go.InScene && go.activeInHierarchy;
		}

		static List<Entry> Entries()
		{
			var list = new List<Entry>();
			foreach (var c in Colliders())
			{
				var e = new Entry { collider = c, body = c.Attached(), shape = c.World() };
				e.bounds = e.shape.Bounds();
				list.Add(e);
			}
			return list;
		}

		static bool Near(Bounds x, Bounds y, float margin)
		{
			Vector3 xl = x.min, xh = x.max, yl = y.min, yh = y.max;
			return xl.x <= yh.x + margin && xh.x >= yl.x - margin
				&& xl.y <= yh.y + margin && xh.y >= yl.y - margin
				&& xl.z <= yh.z + margin && xh.z >= yl.z - margin;
		}

		static void Move(Rigidbody body, Vector3 delta, List<Entry> entries)
		{
			body.transform.position = body.transform.position + delta;
			foreach (var e in entries)
			{
				if (!ReferenceEquals(e.body, body)) continue;
				e.shape.Translate(delta);
				e.bounds = e.shape.Bounds();
			}
		}

		/// <summary>Integrates the bodies, applies MovePosition/MoveRotation, pushes dynamic bodies out of other colliders, then sends the enter and exit messages.</summary>
		internal static void Step(float dt)
		{
			var bodies = new List<Rigidbody>();
			foreach (var go in Engine.objects.ToArray())
			{
				if (!Usable(go)) continue;
				foreach (var c in go.components)
				{
					if (c is Rigidbody rb && !rb.destroyed) bodies.Add(rb);
				}
			}
			foreach (var rb in bodies) rb.Integrate(dt);
			var entries = Entries();
			Resolve(bodies, entries);
			SendMessages(entries);
		}

		static void Resolve(List<Rigidbody> bodies, List<Entry> entries)
		{
			for (int pass = 0; pass < ResolvePasses; pass++)
			{
				bool moved = false;
				foreach (var body in bodies)
				{
					if (!body.Dynamic) continue;
					foreach (var own in entries.FindAll(e => ReferenceEquals(e.body, body) && !e.collider.isTrigger))
					{
						foreach (var other in entries)
						{
							if (other.collider.isTrigger || ReferenceEquals(other.body, body)) continue;
							if (!Near(own.bounds, other.bounds, 0)) continue;
							float sep = Separation(own.shape, other.shape, out Vector3 n, out _);
							if (sep >= 0) continue;
							moved = true;
							Rigidbody them = other.body;
							if (them != null && them.Dynamic)
							{
								// Two free bodies of equal mass: each moves half the way and they share the speed along the normal.
								Move(body, n * (-sep * 0.5f), entries);
								Move(them, n * (sep * 0.5f), entries);
								float va = Vector3.Dot(body.linear, n), vb = Vector3.Dot(them.linear, n);
								if (va - vb < 0)
								{
									float shared = (va + vb) * 0.5f;
									body.linear += n * (shared - va);
									them.linear += n * (shared - vb);
								}
							}
							else
							{
								Move(body, n * -sep, entries);
								float vn = Vector3.Dot(body.linear, n);
								// Only the speed into the other collider is removed, and no
								// friction acts. In Unity the default physics material has
								// friction, so a body that slides along a surface here keeps a
								// speed Unity would slow.
								if (vn < 0) body.linear -= n * vn;
							}
						}
					}
				}
				if (!moved) break;
			}
		}

		static void SendMessages(List<Entry> entries)
		{
			var now = new List<Pair>();
			var index = new Dictionary<(int, int), Pair>();
			// Only pairs with a Rigidbody can send messages: each is visited once, from its first collider with a body.
			for (int i = 0; i < entries.Count; i++)
			{
				if (entries[i].body is null) continue;
				for (int j = 0; j < entries.Count; j++)
				{
					if (j == i || (j < i && !(entries[j].body is null)) || ReferenceEquals(entries[i].body, entries[j].body)) continue;
					Entry x = entries[Math.Min(i, j)], y = entries[Math.Max(i, j)];
					bool trigger = x.collider.isTrigger || y.collider.isTrigger;
					if (!trigger && !Free(x.body) && !Free(y.body)) continue;
					if (!Near(x.bounds, y.bounds, ContactOffset)) continue;
					float sep = Separation(x.shape, y.shape, out Vector3 n, out Vector3 point);
					if (sep >= ContactOffset) continue;
					var pair = new Pair { a = x.collider, b = y.collider, rb_a = x.body, rb_b = y.body, trigger = trigger, normal = n, point = point };
					now.Add(pair);
					index[Key(pair)] = pair;
				}
			}
			var before = new Dictionary<(int, int), Pair>();
			foreach (var p in touching) before[Key(p)] = p;
			List<Pair> was = touching;
			touching = now;
			foreach (var p in was)
			{
				if (!index.TryGetValue(Key(p), out var q) || q.trigger != p.trigger) Exit(p);
			}
			// Only Enter and Exit messages are ever sent. Unlike Unity, no OnCollisionStay or
			// OnTriggerStay arrives for pairs that stay in contact from one step to the next.
			foreach (var p in now)
			{
				if (!before.TryGetValue(Key(p), out var q) || q.trigger != p.trigger) Enter(p);
			}
		}

		static bool Free(Rigidbody body)
		{
			return !(body is null) && !body.isKinematic;
		}

		static (int, int) Key(Pair p)
		{
			int x = p.a.GetInstanceID(), y = p.b.GetInstanceID();
			return x < y ? (x, y) : (y, x);
		}

		static void Enter(Pair p)
		{
			if (p.trigger)
			{
				Deliver(p.a, p.rb_a, "OnTriggerEnter", p.b);
				Deliver(p.b, p.rb_b, "OnTriggerEnter", p.a);
			}
			else
			{
				Deliver(p.a, p.rb_a, "OnCollisionEnter", new Collision(p.b, new[] { new ContactPoint { point = p.point, normal = p.normal } }));
				Deliver(p.b, p.rb_b, "OnCollisionEnter", new Collision(p.a, new[] { new ContactPoint { point = p.point, normal = -p.normal } }));
			}
		}

		static void Exit(Pair p)
		{
			if (p.trigger)
			{
				Deliver(p.a, p.rb_a, "OnTriggerExit", p.b);
				Deliver(p.b, p.rb_b, "OnTriggerExit", p.a);
			}
			else
			{
				Deliver(p.a, p.rb_a, "OnCollisionExit", new Collision(p.b, new ContactPoint[0]));
				Deliver(p.b, p.rb_b, "OnCollisionExit", new Collision(p.a, new ContactPoint[0]));
			}
		}

		/// <summary>To the collider's object and, if another, its Rigidbody's object; only while that object is active.</summary>
		static void Deliver(Collider self, Rigidbody body, string message, object arg)
		{
			GameObject go = self.game_object;
			if (go != null && go.activeInHierarchy) Engine.SendMessage(go, message, arg);
			if (body == null) return;
			GameObject owner = body.game_object;
			if (!ReferenceEquals(owner, go) && owner != null && owner.activeInHierarchy) Engine.SendMessage(owner, message, arg);
		}
	}
}
