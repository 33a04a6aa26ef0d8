// Stand-in for the Unity engine: the scene, its frame loop and the copying that Instantiate does,
// plus the host-side calls that Unity's player makes itself (run a frame, keep a prefab out of
// the scene, start an empty scene).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<GameObject> doomed = new List<GameObject>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static readonly object Keep = new object();
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>Empties the scene, as loading another one does; static fields keep their values.</summary>
		public static void Reset() {
			objects.Clear();
			doomed.Clear();
			Object.loaded.Clear();
			Time.time = 0;
			Input.buttons.Clear();
			GUI.labels.Clear();
		}

		/// <summary>Takes an object and its children out of the scene, as a prefab asset is.</summary>
		public static void MakePrefab(GameObject root) {
			foreach (var go in Hierarchy(root)) {
				go.prefab = true;
				objects.Remove(go);
			}
		}

		/// <summary>
		/// One frame: Awake for what became active, Start for what has not started (again while
		/// Start creates more), then Update and OnGUI, then the destruction that Destroy asked for.
		/// </summary>
		public static void RunFrame(float deltaTime) {
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			bool any;
			do {
				foreach (var go in objects.ToArray()) Wake(go);
				any = false;
				foreach (var b in Live()) {
					if (b.started || !Runs(b)) continue;
					b.started = any = true;
					Call(b, "Start");
				}
			} while (any);
			foreach (var b in Live()) if (b.started && Runs(b)) Call(b, "Update");
			GUI.labels.Clear();
			foreach (var b in Live()) if (b.started && Runs(b)) Call(b, "OnGUI");
			foreach (var root in doomed) {
				foreach (var go in Hierarchy(root)) {
					go.destroyed = true;
					objects.Remove(go);
					Object.loaded.ExceptWith(go.components.Append<Object>(go));
				}
				root.transform.parent = null;
			}
			doomed.Clear();
		}

		// A snapshot of the awake behaviours; Runs checks again at each call, as earlier calls may
		// switch objects off.
		static MonoBehaviour[] Live() => objects.Where(go => go.activeInHierarchy)
			.SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.awoken && Runs(b)).ToArray();

		static bool Runs(MonoBehaviour b) => b.enabled && b.gameObject.activeInHierarchy;

		internal static IEnumerable<GameObject> Hierarchy(GameObject root) =>
			new[] { root }.Concat(root.transform.children.ToArray().SelectMany(child => Hierarchy(child.gameObject)));

		internal static void Awaken(GameObject root) {
			foreach (var go in Hierarchy(root)) Wake(go);
		}

		static void Wake(GameObject go) {
			if (!go.activeInHierarchy) return;
			foreach (var b in go.components.OfType<MonoBehaviour>().ToArray()) {
				if (b.awoken) continue;
				b.awoken = true;
				Call(b, "Awake");
			}
		}

		/// <summary>Calls a message method found by name, public or private, with no argument or one.</summary>
		internal static void Call(Component target, string methodName, object argument = null) {
			var key = (target.GetType(), methodName);
			if (!methods.TryGetValue(key, out var method)) {
				for (var type = key.Item1; type != null && method == null; type = type.BaseType) {
					method = type.GetMethod(methodName, Members | BindingFlags.DeclaredOnly);
				}
				methods[key] = method;
			}
			if (method == null) return;
			var arguments = method.GetParameters().Length == 0 ? null : new[] { argument };
			method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
		}

		/// <summary>
		/// Copies a hierarchy: every component is a fresh instance that takes the original's
		/// serialized fields, and references into the copied hierarchy point at the copies.
		/// </summary>
		internal static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			var copy = new GameObject(source.name) { layer = source.layer, activeSelf = source.activeSelf };
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.parent = parent;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (var component in source.components.Skip(1)) map[component] = copy.AddComponent(component.GetType());
			foreach (var child in source.transform.children) Clone(child.gameObject, copy.transform, map);
			if (parent == null) {
				foreach (var pair in map) {
					if (pair.Key is Component component && !(component is Transform)) CopyFields(component, pair.Value, map);
				}
			}
			return copy;
		}

		// The engine's own components copy all their state; scripts copy what Unity serializes:
		// public fields not marked [NonSerialized].
		static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
			for (var type = from.GetType(); type != typeof(Component) && type != typeof(object); type = type.BaseType) {
				bool engine = type.Assembly == typeof(Engine).Assembly;
				foreach (var field in type.GetFields(Members | BindingFlags.DeclaredOnly)) {
					if (!engine && (!field.IsPublic || field.IsNotSerialized || field.IsInitOnly)) continue;
					object value = Copy(field.GetValue(from), map, engine);
					if (value != Keep) field.SetValue(to, value);
				}
			}
		}

		static object Copy(object value, Dictionary<Object, Object> map, bool engine) {
			if (value == null) return null;
			if (value is Object obj) return map.TryGetValue(obj, out var copy) ? copy : obj;
			var type = value.GetType();
			if (engine || type.IsValueType || value is string) return value;
			if (value is Array array) {
				var result = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) {
					object element = Copy(array.GetValue(i), map, false);
					if (element == Keep) return Keep;
					result.SetValue(element, i);
				}
				return result;
			}
			// Classes of the game marked [Serializable] are copied member by member; library types
			// such as ArrayList are not serialized and keep the fresh value.
			if (type.IsSerializable && type.Assembly != typeof(object).Assembly) {
				var result = Activator.CreateInstance(type, true);
				CopyFields(value, result, map);
				return result;
			}
			return Keep;
		}
	}
}
