// Stand-in for the engine's object model: objects, game objects, components, behaviours and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool destroyed;
		string _name = "";

		public virtual string name { get { return _name; } set { _name = value; } }

		public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
		public static bool operator ==(Object a, Object b) => ReferenceEquals(a, null) || ReferenceEquals(b, null) ? !a == !b : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => ReferenceEquals(this, other);
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name;

		public static T Instantiate<T>(T original) where T : Object
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				var clone = (T)original.MemberwiseClone();
				clone.destroyed = false;
				return clone;
			}
			var map = new Dictionary<object, object>();
			GameObject copy = source.Copy(map, null);
			copy.name = source.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component from && !(from is Transform))
					CopyFields(from, (Component)pair.Value, map);
			if (copy.activeInHierarchy)
				Scene.Awaken(copy);
			return (T)map[original];
		}

		/// Field values are copied as the engine serializes them: references into the copied hierarchy point
		/// at the copies, and an event gets a fresh instance without the runtime listeners.
		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Private fields of game scripts are skipped here even with SerializeField,
					// which the engine copies.
					if (f.IsNotSerialized || !(engine || f.IsPublic))
						continue;
					object value = f.GetValue(from);
					if (value is UnityEvent)
						value = Activator.CreateInstance(value.GetType());
					else if (value != null && map.TryGetValue(value, out object mapped))
						value = mapped;
					f.SetValue(to, value);
				}
			}
		}

		public static void Destroy(Object obj)
		{
			if (obj)
				Scene.destroyQueue.Add(obj);
		}

		public static T[] FindObjectsOfType<T>() where T : Object =>
			Scene.Active().SelectMany(go => go.components.OfType<T>()).ToArray();
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool _activeSelf = true;

		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
			Scene.roots.Add(this);
			foreach (Type type in components)
				if (!typeof(Transform).IsAssignableFrom(type))
					AddComponent(type);
		}

		public bool activeSelf => _activeSelf;
		public bool activeInHierarchy => _activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			bool was = activeInHierarchy;
			_activeSelf = value;
			Scene.ActivationChanged(this, was);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			var component = Attach((Component)Activator.CreateInstance(type, true));
			if (activeInHierarchy)
				Scene.Awake(component);
			return component;
		}

		Component Attach(Component component)
		{
			component.owner = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

		/// The object itself always; descendants only while they are active themselves.
		public T[] GetComponentsInChildren<T>()
		{
			var result = new List<T>();
			Collect(this, result);
			return result.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> result)
		{
			result.AddRange(go.components.OfType<T>());
			foreach (Transform child in go.transform.children)
				if (child.gameObject.activeSelf)
					Collect(child.gameObject, result);
		}

		internal GameObject Copy(Dictionary<object, object> map, Transform parent)
		{
			var copy = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
			copy._activeSelf = _activeSelf;
			map[this] = copy;
			map[transform] = copy.transform;
			transform.CopyTo(copy.transform);
			if (parent != null)
				copy.transform.SetParent(parent, false);
			foreach (Component c in components)
				if (!(c is Transform))
					map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.Copy(map, copy.transform);
			return copy;
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject owner;
		[NonSerialized] internal bool awoken, started;

		public GameObject gameObject => owner;
		public Transform transform => owner.transform;
		public override string name { get { return owner.name; } set { owner.name = value; } }

		public T GetComponent<T>() => owner.GetComponent<T>();
		public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// Toggling enabled sends no OnEnable or OnDisable here, unlike the engine.
		/// </summary>
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => Scene.StartCoroutine(this, routine);

		public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Scene.Method(GetType(), methodName).Invoke(this, null));

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.done = true;
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSecondsRealtime(float time) { seconds = time; }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingFor;
		internal float until;
		internal int frame;
		internal bool done;

		internal bool Ready()
		{
			if (Time.frameCount < frame)
				return false;
			if (waitingFor is Coroutine other)
				return other.done;
			if (waitingFor is AsyncOperation operation)
				return operation.isDone;
			return Time.time >= until - 1e-5f;
		}

		/// Runs the routine to its next yield; a yielded routine runs nested at once.
		internal void Step()
		{
			while (stack.Count > 0 && !done)
			{
				IEnumerator top = stack.Peek();
				if (!top.MoveNext())
				{
					stack.Pop();
					continue;
				}
				object value = top.Current;
				if (value is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				waitingFor = value;
				frame = Time.frameCount + 1;
				// WaitForSecondsRealtime is timed with Time.time here, the same as WaitForSeconds;
				// in the engine it ignores the time scale.
				until = Time.time + (value is WaitForSeconds w ? w.seconds : value is WaitForSecondsRealtime r ? r.seconds : 0);
				return;
			}
			done = true;
		}
	}

	/// The scene of the stand-in: its root objects, running coroutines and the engine's message calls.
	static class Scene
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		static readonly HashSet<string> reported = new HashSet<string>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		/// Every object active in the hierarchy, parents before children.
		internal static IEnumerable<GameObject> Active()
		{
			var stack = new Stack<GameObject>(roots.Where(go => go.activeSelf).Reverse());
			while (stack.Count > 0)
			{
				GameObject go = stack.Pop();
				yield return go;
				for (int i = go.transform.children.Count - 1; i >= 0; i--)
					if (go.transform.children[i].gameObject.activeSelf)
						stack.Push(go.transform.children[i].gameObject);
			}
		}

		internal static IEnumerable<GameObject> All(GameObject go) =>
			new[] { go }.Concat(go.transform.children.ToArray().SelectMany(c => All(c.gameObject)));

		internal static MethodInfo Method(Type type, string name)
		{
			if (!methods.TryGetValue((type, name), out MethodInfo method))
			{
				for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				methods[(type, name)] = method;
			}
			return method;
		}

		internal static void Send(Component component, string message)
		{
			MethodInfo method = component is MonoBehaviour ? Method(component.GetType(), message) : null;
			if (method != null)
				Run(() => method.Invoke(component, null));
		}

		internal static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				// The same exception is logged only once here; the engine logs it every time it is
				// thrown.
				if (reported.Add(inner.ToString()))
					Debug.LogException(inner);
			}
		}

		internal static void Awake(Component component)
		{
			if (component.awoken)
				return;
			component.awoken = true;
			Send(component, "Awake");
		}

		internal static void Awaken(GameObject go)
		{
			if (!go.activeInHierarchy)
				return;
			foreach (Component c in go.components.ToArray())
				Awake(c);
			foreach (Transform child in go.transform.children.ToArray())
				Awaken(child.gameObject);
		}

		/// Called after an object's active state or parent changed: wakes what became active, and stops the
		/// coroutines of the behaviours on and under what became inactive.
		internal static void ActivationChanged(GameObject go, bool wasActive)
		{
			if (!wasActive && go.activeInHierarchy)
				Awaken(go);
			else if (wasActive && !go.activeInHierarchy)
			{
				var stopped = new HashSet<GameObject>(All(go));
				coroutines.ForEach(c => c.done |= stopped.Contains(c.owner.gameObject));
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var coroutine = new Coroutine { owner = owner };
			coroutine.stack.Push(routine);
			coroutines.Add(coroutine);
			Run(coroutine.Step);
			return coroutine;
		}

		internal static void Frame()
		{
			var behaviours = Active().SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToArray();
			foreach (MonoBehaviour b in behaviours)
				if (!b.started && b.enabled && b.gameObject.activeInHierarchy)
				{
					b.started = true;
					Send(b, "Start");
				}
			foreach (MonoBehaviour b in behaviours)
				if (b.started && b.enabled && b.gameObject.activeInHierarchy)
					Send(b, "Update");
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && c.Ready())
					Run(() => { try { c.Step(); } catch { c.done = true; throw; } });
			coroutines.RemoveAll(c => c.done);
			foreach (Object obj in destroyQueue.ToArray())
				DestroyNow(obj);
			destroyQueue.Clear();
		}

		/// <summary>
		/// No OnDisable or OnDestroy is sent here, unlike the engine.
		/// </summary>
		static void DestroyNow(Object obj)
		{
			if (obj is GameObject go)
			{
				foreach (GameObject each in All(go))
				{
					each.destroyed = true;
					each.components.ForEach(c => c.destroyed = true);
				}
				coroutines.ForEach(c => c.done |= c.owner.destroyed);
				go.transform.Detach();
			}
			else if (obj is Component component)
			{
				component.destroyed = true;
				component.gameObject.components.Remove(component);
				coroutines.ForEach(c => c.done |= c.owner == component);
			}
			obj.destroyed = true;
		}

		internal static void Clear()
		{
			foreach (GameObject go in roots.ToArray())
				DestroyNow(go);
			roots.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			reported.Clear();
		}
	}
}
