// Stand-in for the Unity engine: objects, components and the scene hierarchy, as plainly as the
// game's scripts need them. Not Unity; see Engine.cs for the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Object {
		// The objects not destroyed, for Resources.FindObjectsOfTypeAll; a new scene empties it.
		internal static readonly HashSet<Object> loaded = new HashSet<Object>();
		string objectName = "";
		public Object() => loaded.Add(this);
		public virtual string name { get => objectName; set => objectName = value; }

		/// <summary>
		/// Copies the whole hierarchy of a GameObject or of a component's object; the copy is awake
		/// on return, and a component original gives back the copy's matching component.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			var map = new Dictionary<Object, Object>();
			GameObject copy = Engine.Clone(original as GameObject ?? ((Component)original).gameObject, null, map);
			copy.name += "(Clone)";
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			Engine.Awaken(copy);
			return map[original];
		}

		/// <summary>Host side: the components of type T on the scene's active objects.</summary>
		public static T[] FindObjectsOfType<T>() where T : Component =>
			Engine.objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();

		/// <summary>Removes a GameObject and its children at the end of the frame, anything else at once.</summary>
		public static void Destroy(Object obj) {
			if (obj is GameObject go) Engine.doomed.Add(go); else loaded.Remove(obj);
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	public class Component : Object {
		internal GameObject owner;
		internal bool awoken, started;
		public GameObject gameObject => owner;
		public Transform transform => owner.transform;
		public override string name { get => owner.name; set => owner.name = value; }
		public T GetComponent<T>() => owner.GetComponent<T>();

		/// <summary>Calls the method on this object's behaviours, then on each parent's.</summary>
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) {
			for (Transform t = transform; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value);
		}
	}

	public class Behaviour : Component {
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour { }

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf = true, prefab, destroyed;
		public int layer;

		public GameObject(string name) {
			this.name = name;
			AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public Transform transform => (Transform)components[0];
		public bool activeInHierarchy => activeSelf && !prefab && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value) {
			activeSelf = value;
			if (value) Engine.Awaken(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		internal Component AddComponent(Type type) {
			var component = (Component)Activator.CreateInstance(type, true);
			component.owner = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		/// <summary>Calls the named method, public or private, on every behaviour of an active object.</summary>
		public void SendMessage(string methodName, object value = null) {
			if (!activeInHierarchy) return;
			foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray()) Engine.Call(behaviour, methodName, value);
		}
	}

	public class Transform : Component {
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 localPosition;
		internal Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		/// <summary>Setting the parent keeps the local values, so set it before the position.</summary>
		public Transform parent {
			get => parentTransform;
			set {
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}

		public Vector3 position {
			get => parent == null ? localPosition : parent.TransformPoint(localPosition);
			set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
		}

		public Quaternion rotation {
			get => parent == null ? localRotation : parent.rotation * localRotation;
			set => localRotation = parent == null ? value : parent.rotation.Inverse() * value;
		}

		internal Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
		internal Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);
		internal Vector3 InverseTransformVector(Vector3 direction) => Vector3.Divide(rotation.Inverse() * direction, lossyScale);
		internal Vector3 InverseTransformPoint(Vector3 point) => InverseTransformVector(point - position);
	}
}
