// Stand-in for the engine's player loop: the host's frame API (EngineRuntime), the life-cycle messages and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	//--------------------------------------------------
	// Messages
	//--------------------------------------------------
	/// <summary>The life-cycle methods that a type declares (public or not, in it or a base), found once.</summary>
	internal sealed class Messages {
		internal const int AWAKE = 0, ON_ENABLE = 1, START = 2, UPDATE = 3, LATE_UPDATE = 4, FIXED_UPDATE = 5,
			ON_DISABLE = 6, ON_DESTROY = 7, ON_APPLICATION_QUIT = 8, ON_GUI = 9;
		private static readonly string[] NAMES = {
			"Awake", "OnEnable", "Start", "Update", "LateUpdate", "FixedUpdate", "OnDisable", "OnDestroy", "OnApplicationQuit", "OnGUI",
		};
		private static readonly Dictionary<Type, Messages> s_types = new Dictionary<Type, Messages>();
		private static readonly Dictionary<(Type, string), MethodInfo> s_named = new Dictionary<(Type, string), MethodInfo>();

		private readonly MethodInfo[] _methods = new MethodInfo[NAMES.Length];

		internal static Messages of(Type type) {
			Messages m;
			if(!s_types.TryGetValue(type, out m)) {
				m = new Messages();
				for(int i = 0; i < NAMES.Length; i++) m._methods[i] = find(type, NAMES[i], 0);
				s_types[type] = m;
			}
			return m;
		}

		private static MethodInfo find(Type type, string name, int maxArgs) {
			for(Type t = type; t != null && t != typeof(object); t = t.BaseType) {
				foreach(MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if(mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length <= maxArgs) return mi;
				}
			}
			return null;
		}

		internal bool has(int id) { return _methods[id] != null; }

		/// <summary>Calls the message if the type has it; an exception is logged and swallowed.</summary>
		internal object send(object target, int id) {
			MethodInfo m = _methods[id];
			return m == null ? null : invoke(m, target, null);
		}

		/// <summary>Calls a message by name with an optional argument (the method may omit it); for other stand-ins (triggers...).</summary>
		internal static void sendByName(object target, string message, object arg) {
			MethodInfo m;
			var key = (target.GetType(), message);
			if(!s_named.TryGetValue(key, out m)) s_named[key] = m = find(target.GetType(), message, 1);
			if(m != null) invoke(m, target, m.GetParameters().Length == 1 ? new[] { arg } : null);
		}

		private static object invoke(MethodInfo m, object target, object[] args) {
			try {
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			} catch(Exception e) {
				Debug.LogException(e);
				return null;
			}
		}
	}

	//--------------------------------------------------
	// EngineRuntime
	//--------------------------------------------------
	/// <summary>The host's API: scene registration and the frame loop.</summary>
	public static partial class EngineRuntime {
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
		internal static readonly List<Object> s_pendingDestroy = new List<Object>();
		internal static readonly Dictionary<string, Type> s_sceneScripts = new Dictionary<string, Type>();
		internal static bool s_quit;
		private static bool s_quitSent;

		/// <summary>Loading scene <paramref name="sceneName"/> makes a GameObject of that name holding <paramref name="rootScript"/> (none when null).</summary>
		public static void registerScene(string sceneName, Type rootScript) {
			s_sceneScripts[sceneName] = rootScript;
		}

		/// <summary>Runs one frame; false once Application.Quit was called.</summary>
		public static bool step() {
			if(s_quitSent) return false;
			try {
				SceneManager.processPending();
			} catch(Exception e) {
				Debug.LogException(e);
			}
			runStarts();
			// FixedUpdate runs exactly once per frame here, where Unity runs it zero or more times
			// per frame at its fixed time step.
			broadcast(Messages.FIXED_UPDATE);
			broadcast(Messages.UPDATE);
			resumeCoroutines(false);
			broadcast(Messages.LATE_UPDATE);
			// OnGUI is sent once per frame, while Unity sends it once for each GUI event, so
			// several times in most frames.
			broadcast(Messages.ON_GUI);
			resumeCoroutines(true);
			processDestroys();
			s_behaviours.RemoveAll(b => b._destroyed);
			s_objects.RemoveAll(g => g._destroyed);
			s_coroutines.RemoveAll(c => c._done);
			Input.endFrame();
			Time.advance();
			if(!s_quit) return true;
			s_quitSent = true;
			foreach(Behaviour b in s_behaviours.ToArray()) {
				if(!b._destroyed && b._gameObject.isLive) b._messages.send(b, Messages.ON_APPLICATION_QUIT);
			}
			return false;
		}

		/// <summary>Destroys every object, clears the loaded scenes and the stand-in's state; time back to 0.</summary>
		public static void reset() {
			foreach(GameObject go in s_objects.ToArray()) {
				if(!go._destroyed && go._transform._parent == null) destroyNow(go);
			}
			s_objects.Clear();
			s_behaviours.Clear();
			s_pendingDestroy.Clear();
			s_coroutines.Clear();
			SceneManager.resetState();
			Time.resetState();
			Screen.resetState();
			Application.resetState();
			GUI.reset();
			QualitySettings.resetState();
			AudioListener.resetState();
			Input.resetState();
			Random.resetState();
			Resources.resetState();
			s_quit = false;
			s_quitSent = false;
		}

		//--------------------------------------------------
		// frame phases
		//--------------------------------------------------
		private static void runStarts() {
			for(int i = 0; i < s_behaviours.Count; i++) {
				Behaviour b = s_behaviours[i];
				if(b._started || b._destroyed || !b._awoken || !b._enabled || !b._gameObject.isLive) continue;
				b._started = true;
				if(b._messages.send(b, Messages.START) is IEnumerator e && b is MonoBehaviour mb) mb.StartCoroutine(e);
			}
		}

		private static void broadcast(int id) {
			int n = s_behaviours.Count;
			for(int i = 0; i < n; i++) {
				Behaviour b = s_behaviours[i];
				if(!b._started || b._destroyed || !b._enabled || !b._messages.has(id) || !b._gameObject.isLive) continue;
				b._messages.send(b, id);
			}
		}

		private static void processDestroys() {
			while(s_pendingDestroy.Count > 0) {
				Object[] list = s_pendingDestroy.ToArray();
				s_pendingDestroy.Clear();
				foreach(Object o in list) destroyNow(o);
			}
		}

		//--------------------------------------------------
		// life cycle
		//--------------------------------------------------
		internal static void register(Behaviour b) {
			b._messages = Messages.of(b.GetType());
			s_behaviours.Add(b);
		}

		/// <summary>Awake (once) and OnEnable for a behaviour whose object became live.</summary>
		internal static void activate(Behaviour b) {
			if(b._destroyed || !b._gameObject.isLive) return;
			if(!b._awoken) {
				b._awoken = true;
				b._messages.send(b, Messages.AWAKE);
			}
			if(b._enabled && !b._enabledSent && !b._destroyed && b._gameObject.isLive) {
				b._enabledSent = true;
				b._messages.send(b, Messages.ON_ENABLE);
			}
		}

		/// <summary>OnDisable for a behaviour whose object is no longer live; its coroutines stop.</summary>
		internal static void deactivate(Behaviour b) {
			if(b._enabledSent) {
				b._enabledSent = false;
				b._messages.send(b, Messages.ON_DISABLE);
			}
			if(b is MonoBehaviour) {
				foreach(Coroutine co in s_coroutines) {
					if(ReferenceEquals(co._owner, b)) co._done = true;
				}
			}
		}

		/// <summary>Sends activation or deactivation down the hierarchy (children that are active themselves).</summary>
		internal static void propagate(GameObject go, bool live) {
			foreach(Component c in go._components.ToArray()) {
				if(c is Behaviour b) {
					if(live) activate(b);
					else deactivate(b);
				}
			}
			foreach(Transform child in go._transform._children.ToArray()) {
				if(child._gameObject._activeSelf) propagate(child._gameObject, live);
			}
		}

		internal static void destroyNow(Object obj) {
			if(ReferenceEquals(obj, null) || obj._destroyed) return;
			if(obj is GameObject go) {
				disableTree(go);
				destroyTree(go);
				Transform p = go._transform._parent;
				if(p != null) p._children.Remove(go._transform);
				return;
			}
			if(obj is Transform) {
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the game object instead.");
				return;
			}
			if(obj is Component c) {
				if(c is Behaviour b) {
					deactivate(b);
					if(b._awoken) b._messages.send(b, Messages.ON_DESTROY);
				}
				c._destroyed = true;
				c._gameObject._components.Remove(c);
				return;
			}
			if(obj is ScriptableObject) {
				Messages m = Messages.of(obj.GetType());
				m.send(obj, Messages.ON_DISABLE);
				m.send(obj, Messages.ON_DESTROY);
			}
			obj._destroyed = true;
		}

		private static void disableTree(GameObject go) {
			foreach(Component c in go._components.ToArray()) {
				if(c is Behaviour b) deactivate(b);
			}
			foreach(Transform child in go._transform._children.ToArray()) disableTree(child._gameObject);
		}

		private static void destroyTree(GameObject go) {
			foreach(Component c in go._components.ToArray()) {
				if(c is Behaviour b && b._awoken && !b._destroyed) b._messages.send(b, Messages.ON_DESTROY);
				c._destroyed = true;
			}
			go._destroyed = true;
			foreach(Transform child in go._transform._children.ToArray()) destroyTree(child._gameObject);
		}
	}

	//--------------------------------------------------
	// Time
	//--------------------------------------------------
	/// <summary>Game time: a fixed 60 frames a second, scaled by timeScale.</summary>
	public static class Time {
		/// <summary>
		/// Every frame counts as exactly 1/60 s whatever the real elapsed time, unlike Unity, which
		/// measures each frame.
		/// </summary>
		private const float FRAME = 1f / 60f;
		internal static double s_time;
		internal static double s_unscaledTime;
		private static int s_frameCount;

		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get { return FRAME * timeScale; } }
		public static float unscaledDeltaTime { get { return FRAME; } }
		public static float time { get { return (float)s_time; } }
		public static float unscaledTime { get { return (float)s_unscaledTime; } }
		/// <summary>Unscaled game time, so that every run is the same run.</summary>
		public static float realtimeSinceStartup { get { return (float)s_unscaledTime; } }
		public static int frameCount { get { return s_frameCount; } }

		internal static void advance() {
			s_time += deltaTime;
			s_unscaledTime += FRAME;
			s_frameCount++;
		}

		internal static void resetState() {
			s_time = 0;
			s_unscaledTime = 0;
			s_frameCount = 0;
			timeScale = 1f;
		}
	}
}
