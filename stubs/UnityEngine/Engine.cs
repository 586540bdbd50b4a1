// Stand-in for the Unity player loop (UnityEngine, internal): the world of objects, lifecycle messages by name,
// coroutines, Invoke, Destroy, Instantiate (hierarchy copy with serialized fields) and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Delayed> invokes = new List<Delayed>();
		static readonly List<Delayed> destroys = new List<Delayed>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static readonly HashSet<Component> awoken = new HashSet<Component>();
		static readonly HashSet<Component> started = new HashSet<Component>();
		internal static string pending_scene;
		/// <summary>While a scene builder runs, objects get no messages: they awake together when it is done, as a loaded scene does.</summary>
		static bool loading;
		static readonly List<GameObject> loaded = new List<GameObject>();
		internal static string active_scene = "";
		internal static int frame;
		/// <summary>Raised at the start of every frame, before any script runs (input systems update here).</summary>
		internal static event Action before_update;

		class Delayed
		{
			public Object target;
			public string method;
			public float time;
			public int frame;
		}

		internal static void Reset()
		{
			foreach (var go in objects.ToArray()) MarkDestroyed(go);
			objects.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroys.Clear();
			awoken.Clear();
			started.Clear();
			pending_scene = null;
			loading = false;
			loaded.Clear();
			active_scene = "";
			frame = 0;
		}

		// ---- lifecycle ----

		internal static void Register(GameObject go)
		{
			objects.Add(go);
			if (loading) loaded.Add(go);
		}

		internal static IEnumerable<GameObject> Hierarchy(GameObject go)
		{
			yield return go;
			foreach (var child in go.transform.children.ToArray())
			{
				foreach (var g in Hierarchy(child.gameObject)) yield return g;
			}
		}

		internal static void ComponentAdded(Component c)
		{
			if (loading || !c.gameObject.activeInHierarchy) return;
			Awake(c);
			if (c is Behaviour b && b.enabled_self && !c.destroyed) SendEnable(b);
		}

		static void Awake(Component c)
		{
			if (!awoken.Add(c)) return;
			Call(c, "Awake");
		}

		internal static void Activated(GameObject root)
		{
			if (loading) return;
			foreach (var go in Hierarchy(root))
			{
				foreach (var c in go.components.ToArray())
				{
					if (c.destroyed || !go.activeInHierarchy) continue;
					Awake(c);
					if (c is Behaviour b && b.enabled_self && !c.destroyed && go.activeInHierarchy) SendEnable(b);
				}
			}
		}

		internal static void Deactivating(GameObject root)
		{
			if (loading) return;
			foreach (var go in Hierarchy(root))
			{
				if (!go.activeInHierarchy) continue;
				foreach (var c in go.components.ToArray())
				{
					if (c is Behaviour b && b.enabled_self && !c.destroyed) SendDisable(b);
					if (c is MonoBehaviour mb) StopCoroutines(mb);
				}
			}
		}

		internal static void Reparented(GameObject go, bool was_active)
		{
			if (loading) return;
			bool now = go.activeInHierarchy;
			if (was_active && !now)
			{
				foreach (var g in Hierarchy(go))
				{
					foreach (var c in g.components.ToArray())
					{
						if (c is Behaviour b && b.enabled_self && g.InActiveChain) Call(b, "OnDisable");
						if (c is MonoBehaviour mb) StopCoroutines(mb);
					}
				}
			}
			else if (!was_active && now) Activated(go);
		}

		internal static void SendEnable(Behaviour b)
		{
			if (loading) return;
			if (b is MonoBehaviour) Awake(b);
			Call(b, "OnEnable");
		}

		internal static void SendDisable(Behaviour b)
		{
			if (loading) return;
			Call(b, "OnDisable");
		}

		// ---- messages by name ----

		static MethodInfo FindMethod(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out var found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && !m.IsGenericMethod)
					.OrderBy(m => m.GetParameters().Length == 0 ? 1 : 0)
					.FirstOrDefault();
				if (found != null) break;
			}
			methods[(type, name)] = found;
			return found;
		}

		internal static object Call(Component c, string name, params object[] args)
		{
			if (!(c is MonoBehaviour mb) || c.destroyed) return null;
			var m = FindMethod(c.GetType(), name);
			if (m == null) return null;
			object[] pass = m.GetParameters().Length == args.Length ? args : m.GetParameters().Length == 0 ? new object[0] : null;
			if (pass == null) return null;
			try
			{
				object result = m.Invoke(c, pass);
				if (result is IEnumerator routine && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine);
				return result;
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		/// <summary>Sends a message to every MonoBehaviour of the object, enabled or not, as Unity does for physics messages.</summary>
		internal static void SendMessage(GameObject go, string name, object arg)
		{
			if (go == null || go.destroyed) return;
			foreach (var c in go.components.ToArray())
			{
				if (!c.destroyed) Call(c, name, arg);
			}
		}

		internal static List<MonoBehaviour> Behaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (var go in objects.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				foreach (var c in go.components)
				{
					if (c is MonoBehaviour mb && mb.enabled_self && !mb.destroyed) list.Add(mb);
				}
			}
			return list;
		}

		internal static void Broadcast(string name, params object[] args)
		{
			foreach (var mb in Behaviours()) Call(mb, name, args);
		}

		internal static void RunStarts()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (var mb in Behaviours())
				{
					if (started.Contains(mb) || !mb.isActiveAndEnabled) continue;
					started.Add(mb);
					any = true;
					Call(mb, "Start");
				}
			}
		}

		internal static void RunPhase(string name)
		{
			foreach (var mb in Behaviours())
			{
				if (mb.destroyed || !mb.isActiveAndEnabled) continue;
				if (!started.Contains(mb))
				{
					started.Add(mb);
					Call(mb, "Start");
					if (mb.destroyed || !mb.isActiveAndEnabled) continue;
				}
				Call(mb, name);
			}
		}

		// ---- coroutines and Invoke ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.gameObject.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			Advance(co);
			if (!co.done) coroutines.Add(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			while (co.stack.Count > 0 && !co.done)
			{
				var top = co.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					co.Stop();
					return;
				}
				if (co.done) return;
				if (!moved)
				{
					co.stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				co.waiting = y;
				co.wait_frame = frame;
				co.wait_until = y is WaitForSeconds w ? Time.time + w.seconds : 0;
				return;
			}
			co.done = true;
		}

		static bool Ready(Coroutine co)
		{
			switch (co.waiting)
			{
				case WaitForSeconds _: return Time.time >= co.wait_until && frame > co.wait_frame;
				case Coroutine other: return other.done;
				case WWW www: return www.isDone;
				// Every other yielded value resumes at the next frame's coroutine pass. Unity
				// instead resumes WaitForEndOfFrame late in the same frame and WaitForFixedUpdate
				// after a physics step.
				default: return frame > co.wait_frame;
			}
		}

		internal static void RunCoroutines()
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.destroyed)
				{
					co.Stop();
					continue;
				}
				if (Ready(co)) Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (var co in coroutines)
			{
				if (co.owner == (object)owner) co.Stop();
			}
		}

		internal static void Invoke(MonoBehaviour owner, string method, float delay)
		{
			invokes.Add(new Delayed { target = owner, method = method, time = Time.time + delay, frame = frame });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			invokes.RemoveAll(d => d.target == (object)owner && d.method == method);
		}

		internal static void RunInvokes()
		{
			foreach (var d in invokes.ToArray())
			{
				if (Time.time < d.time || frame <= d.frame || !invokes.Contains(d)) continue;
				invokes.Remove(d);
				if (!d.target.destroyed) Call((Component)d.target, d.method);
			}
		}

		// ---- destroy ----

		internal static void Destroy(Object obj, float delay)
		{
			destroys.Add(new Delayed { target = obj, time = Time.time + delay, frame = frame });
		}

		internal static void RunDestroys()
		{
			foreach (var d in destroys.ToArray())
			{
				if (Time.time < d.time) continue;
				destroys.Remove(d);
				DestroyNow(d.target);
			}
		}

		/// <summary>
		/// A Transform falls to the last branch and is only marked destroyed while its object stays
		/// in the world. Unity instead refuses to destroy a Transform and logs an error.
		/// </summary>
		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject go)
			{
				bool active = go.activeInHierarchy;
				foreach (var g in Hierarchy(go).Reverse().ToArray())
				{
					foreach (var c in g.components.ToArray()) DestroyComponent(c, active && g.activeInHierarchy);
					if (g != go) MarkDestroyed(g);
				}
				if (go.transform.parent_transform != null) go.transform.parent_transform.children.Remove(go.transform);
				MarkDestroyed(go);
			}
			else if (obj is Component c && !(c is Transform))
			{
				DestroyComponent(c, c.gameObject.activeInHierarchy);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c, bool active)
		{
			if (c.destroyed) return;
			if (active && c is Behaviour b && b.enabled_self) Call(b, "OnDisable");
			if (awoken.Contains(c)) Call(c, "OnDestroy");
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(mb);
				invokes.RemoveAll(d => d.target == (object)mb);
			}
			c.destroyed = true;
			awoken.Remove(c);
			started.Remove(c);
		}

		static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			foreach (var c in go.components) c.destroyed = true;
			objects.Remove(go);
		}

		// ---- scenes ----

		/// <summary>Loads the pending scene; as in Unity, the first scene of the run gets no OnLevelWasLoaded.</summary>
		internal static void RunSceneLoad(bool first = false)
		{
			if (pending_scene == null) return;
			string name = pending_scene;
			pending_scene = null;
			foreach (var go in objects.ToArray())
			{
				if (go.destroyed || go.is_asset || go.transform.parent_transform != null || go.dont_destroy) continue;
				DestroyNow(go);
			}
			active_scene = name;
			Time.LevelLoaded();
			if (Host.scenes.TryGetValue(name, out var builder))
			{
				loading = true;
				try
				{
					builder();
				}
				finally
				{
					loading = false;
				}
				foreach (var go in loaded.ToArray())
				{
					if (!go.destroyed && go.transform.parent_transform == null && go.activeInHierarchy) Activated(go);
				}
				loaded.Clear();
			}
			if (!first) Broadcast("OnLevelWasLoaded", Host.build_order.IndexOf(name));
		}

		// ---- find and instantiate ----

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			foreach (var go in objects.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (var c in go.components.ToArray())
				{
					if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
				}
			}
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) return CloneAsset(original);
			var map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(source, map);
			copy.is_asset = true;
			foreach (var pair in map.ToArray()) CopyFields(pair.Key, pair.Value, map);
			copy.name = source.name + "(Clone)";
			copy.transform.position = position ?? source.transform.position;
			copy.transform.rotation = rotation ?? source.transform.rotation;
			copy.is_asset = false;
			if (copy.activeInHierarchy) Activated(copy);
			return map[original];
		}

		static Object CloneAsset(Object original)
		{
			var copy = (Object)Activator.CreateInstance(original.GetType(), true);
			CopyFields(original, copy, new Dictionary<Object, Object>());
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name, source.transform.GetType());
			go.is_asset = true;
			go.active_self = source.active_self;
			go.layer = source.layer;
			go.tag_name = source.tag_name;
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (var c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.game_object = go;
				go.components.Add(nc);
				map[c] = nc;
			}
			foreach (var child in source.transform.children)
			{
				var cc = CloneTree(child.gameObject, map);
				cc.transform.parent_transform = go.transform;
				go.transform.children.Add(cc.transform);
				cc.is_asset = false;
			}
			return go;
		}

		static readonly Type[] skip_bases = { typeof(MonoBehaviour), typeof(Behaviour), typeof(Component), typeof(Object), typeof(object) };

		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			if (from is GameObject) return;
			bool builtin = from.GetType().Assembly == typeof(Engine).Assembly;
			for (Type t = from.GetType(); !skip_bases.Contains(t); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral) continue;
					if (builtin)
					{
						if (f.Name != "children" && f.Name != "parent_transform") f.SetValue(to, Copy(f.GetValue(from), map, false));
					}
					else if (Serialized(f)) f.SetValue(to, Copy(f.GetValue(from), map, true));
				}
			}
		}

		/// <summary>As Unity's serializer does, a new script's serialized class, array and list fields are never null.</summary>
		internal static void FillSerialized(object target)
		{
			for (Type t = target.GetType(); t != null && !skip_bases.Contains(t); t = t.BaseType)
			{
				if (t.Assembly == typeof(Engine).Assembly) return;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!Serialized(f) || f.GetValue(target) != null || typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(string)) continue;
					if (f.FieldType.IsArray) f.SetValue(target, Array.CreateInstance(f.FieldType.GetElementType(), 0));
					else if (!f.FieldType.IsValueType)
					{
						object value = Activator.CreateInstance(f.FieldType, true);
						f.SetValue(target, value);
						if (!f.FieldType.IsGenericType) FillSerialized(value);
					}
				}
			}
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsNotSerialized || f.IsInitOnly) return false;
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
			return SerializableType(f.FieldType);
		}

		static bool SerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && SerializableType(t.GetGenericArguments()[0]);
			if (t.IsValueType && t.Namespace == "UnityEngine") return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
			return t.IsSerializable;
		}

		static object Copy(object value, Dictionary<Object, Object> map, bool deep)
		{
			switch (value)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
				case string _: return value;
				case Array a:
					var arr = (Array)a.Clone();
					for (int i = 0; i < arr.Length; i++) arr.SetValue(Copy(a.GetValue(i), map, deep), i);
					return arr;
				case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var nl = (IList)Activator.CreateInstance(value.GetType());
					foreach (var item in list) nl.Add(Copy(item, map, deep));
					return nl;
			}
			Type type = value.GetType();
			if (!deep || type.IsPrimitive || type.IsEnum || (type.IsValueType && type.Namespace == "UnityEngine") || !type.IsSerializable) return value;
			object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (Serialized(f)) f.SetValue(copy, Copy(f.GetValue(value), map, true));
				}
			}
			return copy;
		}

		// ---- the frame ----

		internal static void Frame()
		{
			frame++;
			Time.BeginFrame();
			before_update?.Invoke();
			// As Unity's player loop (EarlyUpdate), pending Start calls run before the frame's FixedUpdate.
			RunStarts();
			while (Time.NextFixedStep())
			{
				RunPhase("FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
			}
			Time.EndFixed();
			RunStarts();
			RunPhase("Update");
			RunInvokes();
			RunCoroutines();
			RunPhase("LateUpdate");
			RunDestroys();
			RunSceneLoad();
			Input.EndFrame();
		}
	}
}
