// Stand-in for the engine's GameObject: components, active state, tags, layers, lookups.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	/// <summary>An object in a scene: a Transform and the components added to it.</summary>
	public sealed class GameObject : Object {
		internal readonly List<Component> _components = new List<Component>();
		internal Transform _transform;
		internal bool _activeSelf = true;
		/// <summary>Set on the root of an asset (prefab): never live, never in a scene.</summary>
		internal bool _asset;
		/// <summary>The scene of a root object (children use their root's).</summary>
		internal SceneData _scene;

		/// <summary>
		/// Any string is accepted as a tag here, and CompareTag below only compares strings,
		/// whereas Unity throws when a tag that is not defined in its tag list is assigned.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is stored here, whereas Unity takes only layers 0 to 31 and reports an error for
		/// any other value.
		/// </summary>
		public int layer { get; set; }

		//--------------------------------------------------
		// construction
		//--------------------------------------------------
		public GameObject() : this("New Game Object") {
		}

		public GameObject(string name) : this(name, Type.EmptyTypes) {
		}

		public GameObject(string name, params Type[] components) {
			this.name = name;
			_transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			_transform._gameObject = this;
			_components.Add(_transform);
			_scene = SceneManager.targetScene;
			EngineRuntime.s_objects.Add(this);
			foreach(Type t in components) {
				if(t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
			}
		}

		//--------------------------------------------------
		// state
		//--------------------------------------------------
		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy {
			get {
				for(Transform t = _transform; t != null; t = t._parent) {
					if(!t._gameObject._activeSelf) return false;
				}
				return true;
			}
		}

		internal GameObject rootObject {
			get {
				Transform t = _transform;
				while(t._parent != null) t = t._parent;
				return t._gameObject;
			}
		}

		/// <summary>Active in a scene (not an asset, not destroyed): receives messages.</summary>
		internal bool isLive { get { return !_destroyed && activeInHierarchy && !rootObject._asset; } }

		public void SetActive(bool value) {
			// A destroyed object is ignored here without a sound, whereas Unity throws a
			// MissingReferenceException when a destroyed object is used.
			if(_activeSelf == value || _destroyed) return;
			bool was = isLive;
			_activeSelf = value;
			bool now = isLive;
			if(was != now) EngineRuntime.propagate(this, now);
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		//--------------------------------------------------
		// components
		//--------------------------------------------------
		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		/// <summary>Adds the component (and those it requires); Awake and OnEnable run at once if the object is live.</summary>
		public Component AddComponent(Type componentType) {
			if(componentType == typeof(RectTransform)) {
				toRectTransform();
				return _transform;
			}
			foreach(RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
				foreach(Type rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 }) {
					if(rt == null || rt.IsAbstract || GetComponent(rt) != null) continue;
					AddComponent(rt);
				}
			}
			// The component is attached even when the object already holds one of a
			// [DisallowMultipleComponent] type, whereas Unity refuses such a duplicate and returns
			// null.
			Component c = attach(componentType);
			if(c is Behaviour b && isLive) EngineRuntime.activate(b);
			return c;
		}

		/// <summary>Creates and attaches a component without sending any message.</summary>
		internal Component attach(Type type) {
			var c = (Component)Activator.CreateInstance(type, true);
			c._gameObject = this;
			_components.Add(c);
			if(c is Behaviour b) EngineRuntime.register(b);
			return c;
		}

		private void toRectTransform() {
			Transform old = _transform;
			if(old is RectTransform) return;
			var rt = new RectTransform();
			rt._gameObject = this;
			rt._localRotation = old._localRotation;
			rt._localScale = old._localScale;
			rt._localPosition = old._localPosition;
			rt._anchoredPosition = new Vector2(old._localPosition.x, old._localPosition.y);
			rt._parent = old._parent;
			if(old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
			rt._children.AddRange(old._children);
			foreach(Transform c in rt._children) c._parent = rt;
			_components[_components.IndexOf(old)] = rt;
			old._destroyed = true;
			_transform = rt;
		}

		public T GetComponent<T>() {
			foreach(Component c in _components) {
				if(c is T t && !c._destroyed) return t;
			}
			return default(T);
		}

		public Component GetComponent(Type type) {
			foreach(Component c in _components) {
				if(type.IsInstanceOfType(c) && !c._destroyed) return c;
			}
			return null;
		}

		public T[] GetComponents<T>() {
			var list = new List<T>();
			foreach(Component c in _components) {
				if(c is T t && !c._destroyed) list.Add(t);
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive) {
			var list = new List<T>();
			if(includeInactive || activeInHierarchy) collect(this, includeInactive, list, true);
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			var list = new List<T>();
			if(includeInactive || activeInHierarchy) collect(this, includeInactive, list, false);
			return list.ToArray();
		}

		public T GetComponentInParent<T>() {
			for(Transform t = _transform; t != null; t = t._parent) {
				if(!t._gameObject.activeInHierarchy) continue;
				T c = t._gameObject.GetComponent<T>();
				if(c != null) return c;
			}
			return default(T);
		}

		private static bool collect<T>(GameObject go, bool includeInactive, List<T> list, bool firstOnly) {
			foreach(Component c in go._components) {
				if(c is T t && !c._destroyed) {
					list.Add(t);
					if(firstOnly) return true;
				}
			}
			foreach(Transform child in go._transform._children) {
				if(!includeInactive && !child._gameObject._activeSelf) continue;
				if(collect(child._gameObject, includeInactive, list, firstOnly)) return true;
			}
			return false;
		}

		//--------------------------------------------------
		// find
		//--------------------------------------------------
		/// <summary>The first live object of the name; a name with '/' is a path (leading '/': from a root).</summary>
		public static GameObject Find(string name) {
			if(name == null) return null;
			bool fromRoot = name.StartsWith("/");
			string path = fromRoot ? name.Substring(1) : name;
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach(GameObject go in EngineRuntime.s_objects) {
				if(!go.isLive || go.name != first) continue;
				if(fromRoot && go._transform._parent != null) continue;
				if(slash < 0) return go;
				Transform t = go._transform.Find(path.Substring(slash + 1));
				if(t != null && t._gameObject.isLive) return t._gameObject;
			}
			return null;
		}
	}
}
