// Stand-in for Unity's object model (UnityEngine): Object with "destroyed equals null", GameObject, Component,
// Behaviour, MonoBehaviour, the scripting attributes and the coroutine yield types. The world they live in is Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int next_id;
		readonly int instance_id = ++next_id;
		internal bool destroyed;

		string object_name;

		/// <summary>A component's name is its object's name.</summary>
		public string name
		{
			get { return this is Component c && c.game_object != null ? c.game_object.name : object_name; }
			set
			{
				if (this is Component c && c.game_object != null) c.game_object.name = value;
				else object_name = value;
			}
		}

		public int GetInstanceID()
		{
			return instance_id;
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		public override bool Equals(object other)
		{
			if (other == null) return IsNull(this);
			return other is Object o && this == o;
		}

		public override int GetHashCode()
		{
			return instance_id;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.Destroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target)) return;
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// Unity accepts only root objects or components on root objects here, warning and
			// marking nothing for any other. This stub instead marks the root of whatever
			// hierarchy the target belongs to.
			if (go != null) go.transform.root.gameObject.dont_destroy = true;
		}

		public static Object Instantiate(Object original)
		{
			return Engine.Clone(original, null, null);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Engine.Clone(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.Clone(original, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Engine.Clone(original, position, rotation);
		}

		public static Object FindObjectOfType(Type type)
		{
			return Engine.FindObjects(type).FirstOrDefault();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return Engine.FindObjects(typeof(T)).Cast<T>().ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active_self = true;
		internal bool dont_destroy;
		internal bool is_asset;
		internal string tag_name = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, new Type[0]) { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Type transform_type = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
			var tr = (Transform)Activator.CreateInstance(transform_type, true);
			tr.game_object = this;
			this.components.Add(tr);
			Engine.Register(this);
			foreach (var type in components)
			{
				if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
			}
		}

		public Transform transform
		{
			get { return (Transform)components[0]; }
		}

		/// <summary>
		/// Any integer is stored in this stub, while Unity accepts only layers 0 to 31 and logs an
		/// error for any other value.
		/// </summary>
		public int layer { get; set; }

		public bool activeSelf
		{
			get { return active_self; }
		}

		public bool activeInHierarchy
		{
			get { return InActiveChain && !transform.root.gameObject.is_asset; }
		}

		internal bool InActiveChain
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent_transform)
				{
					if (!t.gameObject.active_self) return false;
				}
				return true;
			}
		}

		internal bool InScene
		{
			get { return !destroyed && !transform.root.gameObject.is_asset; }
		}

		public void SetActive(bool value)
		{
			if (destroyed || value == active_self) return;
			bool was = activeInHierarchy;
			if (!value) Engine.Deactivating(this);
			active_self = value;
			if (value && !was && activeInHierarchy) Engine.Activated(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.game_object = this;
			Engine.FillSerialized(c);
			components.Add(c);
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			}
			Engine.ComponentAdded(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (var c in components)
			{
				if (!c.destroyed && c is T t) return t;
			}
			return default(T);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that was never defined gives an empty array here, and so null from
			// FindGameObjectWithTag, unlike Unity, which throws for an undefined tag.
			return Engine.objects.Where(g => g.activeInHierarchy && g.tag_name == tag).ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject game_object;

		public GameObject gameObject
		{
			get { return game_object; }
		}

		public Transform transform
		{
			get { return game_object.transform; }
		}

		public bool CompareTag(string tag)
		{
			return game_object.tag_name == tag;
		}

		public T GetComponent<T>()
		{
			return game_object.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return game_object.components.Where(c => !c.destroyed).OfType<T>().ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentsInChildren<T>().FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			var list = new List<T>();
			Collect(transform, list);
			return list.ToArray();
		}

		static void Collect<T>(Transform t, List<T> list)
		{
			if (!t.gameObject.active_self) return;
			list.AddRange(t.gameObject.components.Where(c => !c.destroyed).OfType<T>());
			foreach (var child in t.children) Collect(child, list);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent_transform)
			{
				if (!t.gameObject.InActiveChain) continue;
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}
	}

	public class Behaviour : Component
	{
		internal bool enabled_self = true;

		public bool enabled
		{
			get { return enabled_self; }
			set
			{
				if (value == enabled_self || destroyed) return;
				bool active = game_object.activeInHierarchy;
				if (!value && active) Engine.SendDisable(this);
				enabled_self = value;
				if (value && active) Engine.SendEnable(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return enabled_self && game_object.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this) routine.Stop();
		}

		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this);
		}

		public void Invoke(string methodName, float time)
		{
			Engine.Invoke(this, methodName, time);
		}

		public void CancelInvoke(string methodName)
		{
			Engine.CancelInvoke(this, methodName);
		}
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waiting;
		internal int wait_frame;
		internal float wait_until;
		internal bool done;

		internal void Stop()
		{
			done = true;
			stack.Clear();
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;

		/// <summary>
		/// This stub takes only one required type, while Unity's RequireComponent also has
		/// constructors for two and three types.
		/// </summary>
		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DisallowMultipleComponent : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class SpaceAttribute : Attribute { }
}
