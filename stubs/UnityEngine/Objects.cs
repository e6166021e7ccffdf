// Stands in for the Unity engine: objects, components, the transform hierarchy, behaviours,
// coroutines and the frame loop. It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		// copies a GameObject with its children and components; a reference into its own hierarchy points at the copy's
		public static Object Instantiate(Object original) {
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = clone((GameObject)original, null, map);
			copy.name += "(Clone)";
			foreach (var pair in map) {
				if (pair.Key is not Component c) continue;
				foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
					object v = f.GetValue(c);
					f.SetValue(pair.Value, v != null && map.TryGetValue(v, out object m) ? m : v);
				}
			}
			return copy;
		}

		static GameObject clone(GameObject original, Transform parent, Dictionary<object, object> map) {
			var copy = new GameObject(original.name);
			copy.transform._parent = parent;
			parent?.children.Add(copy.transform);
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			copy.transform.localScale = original.transform.localScale;
			map[original] = copy;
			foreach (Component c in original.components)
				map[c] = c is Transform ? copy.transform : copy.add(c.GetType());
			foreach (Transform child in original.transform.children)
				clone(child.gameObject, copy.transform, map);
			return copy;
		}

		// takes an object and its children out of the scene
		public static void Destroy(Object obj) {
			// The object leaves the scene at once. Unity delays destruction until after the
			// current Update loop. A component passed here throws at the cast, whereas Unity would
			// remove just that component.
			var go = (GameObject)obj;
			go.transform._parent?.children.Remove(go.transform);
			go.remove();
		}

		static Dictionary<Type, (int, Array)> found = new Dictionary<Type, (int, Array)>();

		// kept till the scene's objects or components change
		public static T[] FindObjectsOfType<T>() where T : Object {
			if (!found.TryGetValue(typeof(T), out var f) || f.Item1 != Engine.version)
				found[typeof(T)] = f = (Engine.version, Engine.objects.SelectMany(o => o.components).OfType<T>().ToArray());
			return (T[])f.Item2;
		}
	}

	public class GameObject : Object {
		public string name;
		internal List<Component> components = new List<Component>();
		internal bool live = true; // in the scene: neither a prefab nor destroyed

		public Transform transform { get; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) {
			this.name = name;
			transform = (Transform)add(typeof(Transform));
			Engine.objects.Add(this);
		}

		internal Component add(Type type) {
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			Engine.version++;
			return c;
		}

		internal void remove() {
			live = false;
			Engine.objects.Remove(this);
			Engine.version++;
			foreach (Transform child in transform.children) child.gameObject.remove();
		}

		public T AddComponent<T>() where T : Component => (T)add(typeof(T));
		public Component AddComponent(string className) => add(typeof(GameObject).Assembly.GetType("UnityEngine." + className));
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component {
		Vector3 _localPosition, _localScale = new Vector3(1, 1, 1), _position, _lossyScale;
		Quaternion _localRotation = Quaternion.identity, _rotation;
		bool dirty = true; // the world pose needs working out again; so do all the children's
		internal Transform _parent;
		internal List<Transform> children = new List<Transform>();

		internal Vector3 localPosition { get => _localPosition; set { _localPosition = value; changed(); } }
		public Quaternion localRotation { get => _localRotation; set { _localRotation = value; changed(); } }
		public Vector3 localScale { get => _localScale; set { _localScale = value; changed(); } }

		void changed() {
			if (dirty) return;
			dirty = true;
			foreach (Transform child in children) child.changed();
		}

		void update() {
			if (!dirty) return;
			if (_parent == null) (_position, _rotation, _lossyScale) = (_localPosition, _localRotation, _localScale);
			else {
				_parent.update();
				_position = _parent._position + _parent._rotation * Vector3.Scale(_parent._lossyScale, _localPosition);
				_rotation = _parent._rotation * _localRotation;
				_lossyScale = Vector3.Scale(_parent._lossyScale, _localScale);
			}
			dirty = false;
		}

		public Vector3 position {
			get { update(); return _position; }
			set => localPosition = _parent == null ? value : Vector3.Scale(new Vector3(1 / _parent.lossyScale.x, 1 / _parent.lossyScale.y, 1 / _parent.lossyScale.z),
				Quaternion.Inverse(_parent.rotation) * (value - _parent.position));
		}

		public Quaternion rotation {
			get { update(); return _rotation; }
			set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}

		public Vector3 lossyScale { get { update(); return _lossyScale; } }
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;

		// keeps the world pose
		public Transform parent {
			get => _parent;
			set {
				Vector3 p = position;
				Quaternion r = rotation;
				_parent?.children.Remove(this);
				_parent = value;
				value?.children.Add(this);
				changed();
				position = p;
				rotation = r;
			}
		}

		/// <summary>
		/// Only a direct child whose name matches exactly is found. Unity also accepts a path such
		/// as "a/b".
		/// </summary>
		public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

		public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);

		// about the world's axes (the scripts pass Space.World)
		public void Rotate(float x, float y, float z, Space relativeTo) => rotation = Quaternion.Euler(x, y, z) * rotation;

		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
	}

	public class MonoBehaviour : Component {
		internal bool started;
		public Coroutine StartCoroutine(IEnumerator routine) => Engine.start(this, routine);
		public static void print(object message) => Console.WriteLine(message);
	}

	public class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal bool done;
	}

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public static class Time {
		/// <summary>
		/// The step is fixed here, while Unity measures each frame's real duration.
		/// </summary>
		public static float deltaTime => 0.02f;
		public static int frameCount { get; internal set; }
		internal static double time;
	}

	// Not Unity's: plays the scene's frames, as Unity's player does.
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static int version; // counts the changes to objects and their components
		static List<Coroutine> coroutines = new List<Coroutine>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		// an empty scene, as loading a new one gives
		public static void reset() {
			objects.Clear();
			version++;
			coroutines.Clear();
			Time.frameCount = 0;
			Time.time = 0;
			Terrain.activeTerrain = null;
		}

		// takes an object and its children out of the scene: no script of theirs runs and physics doesn't see them; their copies are live
		public static void prefab(GameObject go) => go.remove();

		public static void play(int frames) {
			for (int i = 0; i < frames; i++) playFrame();
		}

		// Start for each new behaviour, FixedUpdate, the physics step, Update, then the coroutines that are due
		public static void playFrame() {
			Time.frameCount++;
			Time.time += Time.deltaTime;
			List<MonoBehaviour> fresh;
			while ((fresh = behaviours().Where(b => !b.started).ToList()).Count > 0) {
				foreach (MonoBehaviour b in fresh) {
					b.started = true;
					if (b.gameObject.live && call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
				}
			}
			foreach (MonoBehaviour b in behaviours()) if (b.gameObject.live) call(b, "FixedUpdate");
			Physics.step();
			foreach (MonoBehaviour b in behaviours()) if (b.gameObject.live && b.started) call(b, "Update");
			foreach (Coroutine c in coroutines.ToList()) if (!c.done && c.owner.gameObject.live && due(c)) step(c);
			coroutines.RemoveAll(c => c.done || !c.owner.gameObject.live);
		}

		static MonoBehaviour[] behaviours() => Object.FindObjectsOfType<MonoBehaviour>();

		static object call(MonoBehaviour b, string name) {
			var key = (b.GetType(), name);
			if (!methods.TryGetValue(key, out MethodInfo m))
				methods[key] = m = b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
			return m?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
		}

		internal static Coroutine start(MonoBehaviour owner, IEnumerator routine) {
			var c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			step(c);
			return c;
		}

		// runs a routine to its next wait; an inner routine that has already ended doesn't hold it
		static void step(Coroutine c) {
			do {
				if (!c.routine.MoveNext()) {
					c.done = true;
					return;
				}
				c.wait = c.routine.Current;
			} while (c.wait is Coroutine inner && inner.done);
			if (c.wait is WaitForSeconds w) c.wait = Time.time + w.seconds;
			else if (c.wait == null) c.wait = Time.frameCount;
		}

		static bool due(Coroutine c) => c.wait switch {
			int frame => Time.frameCount > frame,
			double at => Time.time >= at - 1e-6,
			Coroutine inner => inner.done,
			_ => true
		};
	}
}
