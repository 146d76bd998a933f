// Stand-in for the engine's Component, Behaviour, MonoBehaviour (coroutines) and ScriptableObject.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine {
	//--------------------------------------------------
	// Component
	//--------------------------------------------------
	/// <summary>A part of a GameObject; made only through GameObject.AddComponent.</summary>
	public class Component : Object {
		internal GameObject _gameObject;

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject?._transform; } }

		public string tag {
			get { return _gameObject.tag; }
			set { _gameObject.tag = value; }
		}

		internal override string getName() { return _gameObject != null ? _gameObject.name : base.getName(); }
		internal override void setName(string value) {
			if(_gameObject != null) _gameObject.name = value;
			else base.setName(value);
		}

		/// <summary>
		/// A plain string comparison, so an undefined tag just gives false, where Unity reports an
		/// error for a tag that is not defined.
		/// </summary>
		public bool CompareTag(string tag) { return _gameObject.tag == tag; }

		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }
	}

	//--------------------------------------------------
	// Behaviour
	//--------------------------------------------------
	/// <summary>A component that can be enabled; the frame loop sends it its messages.</summary>
	public class Behaviour : Component {
		internal bool _enabled = true;
		internal bool _awoken;
		internal bool _started;
		/// <summary>OnEnable was sent and OnDisable not yet.</summary>
		internal bool _enabledSent;
		internal Messages _messages;

		public bool enabled {
			get { return _enabled; }
			set {
				if(_enabled == value) return;
				_enabled = value;
				if(_destroyed || _gameObject == null || !_awoken || !_gameObject.isLive) return;
				if(value && !_enabledSent) {
					_enabledSent = true;
					_messages.send(this, Messages.ON_ENABLE);
				} else if(!value && _enabledSent) {
					_enabledSent = false;
					_messages.send(this, Messages.ON_DISABLE);
				}
			}
		}

		public bool isActiveAndEnabled { get { return _enabled && _gameObject != null && _gameObject.isLive; } }
	}

	//--------------------------------------------------
	// MonoBehaviour
	//--------------------------------------------------
	/// <summary>The base of the game's scripts: coroutines.</summary>
	public class MonoBehaviour : Behaviour {
		public Coroutine StartCoroutine(IEnumerator routine) {
			return startCoroutine(routine, null);
		}

		/// <summary>
		/// Only parameterless methods are found, and there is no overload that passes an argument,
		/// unlike Unity's StartCoroutine(string, object).
		/// </summary>
		public Coroutine StartCoroutine(string methodName) {
			MethodInfo m = null;
			for(Type t = GetType(); t != null && m == null; t = t.BaseType) {
				m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			}
			if(m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return startCoroutine((IEnumerator)m.Invoke(this, null), methodName);
		}

		private Coroutine startCoroutine(IEnumerator routine, string methodName) {
			if(routine == null) throw new NullReferenceException("routine is null");
			if(_gameObject == null || !_gameObject.isLive) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine, methodName);
			EngineRuntime.s_coroutines.Add(co);
			EngineRuntime.advance(co);
			return co;
		}

		public void StopCoroutine(Coroutine routine) {
			if(routine != null && routine._owner == this) routine._done = true;
		}

		public void StopCoroutine(IEnumerator routine) {
			foreach(Coroutine co in EngineRuntime.s_coroutines) {
				if(co._owner == this && co._routine == routine) co._done = true;
			}
		}

		public void StopCoroutine(string methodName) {
			foreach(Coroutine co in EngineRuntime.s_coroutines) {
				if(co._owner == this && co._methodName == methodName) co._done = true;
			}
		}

		public void StopAllCoroutines() {
			foreach(Coroutine co in EngineRuntime.s_coroutines) {
				if(co._owner == this) co._done = true;
			}
		}
	}

	//--------------------------------------------------
	// ScriptableObject
	//--------------------------------------------------
	/// <summary>A data object outside any scene.</summary>
	public class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject {
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type) {
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Messages m = Messages.of(type);
			m.send(so, Messages.AWAKE);
			m.send(so, Messages.ON_ENABLE);
			return so;
		}
	}
}
