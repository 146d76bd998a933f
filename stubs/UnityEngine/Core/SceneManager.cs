// Stand-in for the engine's SceneManagement: a loaded scene is a GameObject named after it holding its registered root script.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode {
		Single = 0,
		Additive = 1,
	}

	/// <summary>The state behind a Scene handle.</summary>
	internal sealed class SceneData {
		internal string name;
		internal bool loaded = true;
	}

	/// <summary>A handle to a scene; default(Scene) is no scene.</summary>
	public struct Scene {
		internal SceneData _data;

		internal Scene(SceneData data) { _data = data; }

		public string name { get { return _data?.name; } }
		public bool isLoaded { get { return _data != null && _data.loaded; } }
		public int rootCount { get { return roots().Count; } }
		public GameObject[] GetRootGameObjects() { return roots().ToArray(); }

		private List<GameObject> roots() {
			var list = new List<GameObject>();
			if(!isLoaded) return list;
			foreach(GameObject go in EngineRuntime.s_objects) {
				if(!go._destroyed && !go._asset && go._transform._parent == null && go._scene == _data) list.Add(go);
			}
			return list;
		}
	}

	/// <summary>Loads and unloads scenes at the start of the next frame.</summary>
	public static class SceneManager {
		private sealed class Pending {
			internal AsyncOperation op;
			internal string name;
			internal LoadSceneMode mode;
			internal SceneData unload;
		}

		private static readonly List<SceneData> s_scenes = new List<SceneData>();
		private static readonly List<Pending> s_pending = new List<Pending>();
		private static SceneData s_active;
		/// <summary>Where new objects go while a scene's root is being made.</summary>
		private static SceneData s_loading;
		internal static SceneData dontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };
		/// <summary>The scenes that the loaded bundles hold as prefab trees, by name.</summary>
		internal static readonly Dictionary<string, Func<GameObject>> s_contents = new Dictionary<string, Func<GameObject>>();

		public static event UnityAction<Scene, Scene> activeSceneChanged;

		internal static SceneData targetScene { get { return s_loading ?? s_active; } }

		public static int sceneCount { get { return s_scenes.Count; } }

		public static Scene GetSceneAt(int index) { return new Scene(s_scenes[index]); }
		public static Scene GetActiveScene() { return new Scene(s_active); }

		public static Scene GetSceneByName(string name) {
			foreach(SceneData s in s_scenes) {
				if(s.name == name) return new Scene(s);
			}
			return default(Scene);
		}

		public static bool SetActiveScene(Scene scene) {
			if(!scene.isLoaded) return false;
			setActive(scene._data);
			return true;
		}

		/// <summary>Loads at the start of the next frame.</summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
			LoadSceneAsync(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
			var p = new Pending { op = new AsyncOperation(), name = sceneName, mode = mode };
			s_pending.Add(p);
			return p.op;
		}

		/// <summary>Null when no loaded scene has the name, or it is the last loaded scene.</summary>
		public static AsyncOperation UnloadSceneAsync(string sceneName) {
			Scene s = GetSceneByName(sceneName);
			if(!s.isLoaded || s_scenes.Count <= 1) return null;
			var p = new Pending { op = new AsyncOperation(), unload = s._data };
			s_pending.Add(p);
			return p.op;
		}

		//--------------------------------------------------
		// frame loop
		//--------------------------------------------------
		/// <summary>Runs the queued loads and unloads in order; a load waiting for allowSceneActivation holds the later ones.</summary>
		internal static void processPending() {
			while(s_pending.Count > 0) {
				Pending p = s_pending[0];
				if(p.unload == null && !p.op.allowSceneActivation) {
					p.op.progress = 0.9f;
					return;
				}
				s_pending.RemoveAt(0);
				try {
					if(p.unload != null) unload(p.unload);
					else load(p.name, p.mode);
				} finally {
					p.op.progress = 1f;
					p.op.isDone = true;
				}
			}
		}

		private static void load(string sceneName, LoadSceneMode mode) {
			Debug.Log("[Scene] load " + sceneName);
			if(mode == LoadSceneMode.Single) {
				foreach(GameObject go in EngineRuntime.s_objects.ToArray()) {
					if(!go._destroyed && go._transform._parent == null && !go._asset && go._scene != dontDestroyScene) EngineRuntime.destroyNow(go);
				}
				foreach(SceneData s in s_scenes) s.loaded = false;
				s_scenes.Clear();
			}
			var data = new SceneData { name = sceneName };
			s_scenes.Add(data);
			if(mode == LoadSceneMode.Single || s_active == null) setActive(data);
			Type root;
			if(!EngineRuntime.s_sceneScripts.TryGetValue(sceneName, out root)) {
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
				return;
			}
			if(root == null) { makeContent(sceneName, data); return; }	// a scene of art alone: only what its bundle holds
			SceneData before = s_loading;
			s_loading = data;
			try {
				var go = new GameObject(sceneName);
				go._activeSelf = false;
				Component script = go.attach(root);
				Placeholders.fill(script);
				go.SetActive(true);
			} finally {
				s_loading = before;
			}
		}

		/// <summary>A bundle's scene written as a prefab tree (NAME.unity that is not empty), made anew at each load.</summary>
		private static void makeContent(string sceneName, SceneData data) {
			Func<GameObject> content;
			if(!s_contents.TryGetValue(sceneName, out content)) return;
			SceneData before = s_loading;
			s_loading = data;
			try {
				Object.Instantiate(content()).name = sceneName;
			} finally {
				s_loading = before;
			}
		}

		private static void unload(SceneData data) {
			foreach(GameObject go in EngineRuntime.s_objects.ToArray()) {
				if(!go._destroyed && !go._asset && go._transform._parent == null && go._scene == data) EngineRuntime.destroyNow(go);
			}
			data.loaded = false;
			s_scenes.Remove(data);
			if(s_active == data) setActive(s_scenes.Count > 0 ? s_scenes[0] : null);
		}

		private static void setActive(SceneData data) {
			SceneData prev = s_active;
			s_active = data;
			if(prev == data || activeSceneChanged == null) return;
			try {
				activeSceneChanged(new Scene(prev), new Scene(data));
			} catch(Exception e) {
				Debug.LogException(e);
			}
		}

		internal static void resetState() {
			s_scenes.Clear();
			s_pending.Clear();
			s_active = null;
			s_loading = null;
			s_contents.Clear();
			activeSceneChanged = null;
			dontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };
		}
	}
}
