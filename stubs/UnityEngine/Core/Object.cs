// Stand-in for the engine's Object: name, null-equality of destroyed objects, Instantiate (deep clone), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	//--------------------------------------------------
	// HideFlags
	//--------------------------------------------------
	[Flags]
	public enum HideFlags {
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61,
	}

	//--------------------------------------------------
	// Object
	//--------------------------------------------------
	/// <summary>Base of every engine object. A destroyed object compares equal to null.</summary>
	public class Object {
		private static int s_lastInstanceId;
		private string _name = "";
		private int _instanceId;
		internal bool _destroyed;

		public string name {
			get { return getName(); }
			set { setName(value); }
		}

		public HideFlags hideFlags { get; set; }

		/// <summary>A number unique to this object, given on first use.</summary>
		public int GetInstanceID() {
			// IDs here are positive, counted up from 1 and handed out on the first call, whereas
			// Unity gives each object its ID when the object is made, a negative one for objects
			// created at run time.
			if(_instanceId == 0) _instanceId = ++s_lastInstanceId;
			return _instanceId;
		}

		internal virtual string getName() { return _name; }
		internal virtual void setName(string value) { _name = value; }

		public override string ToString() {
			return _destroyed ? "null" : name + " (" + GetType().FullName + ")";
		}

		//--------------------------------------------------
		// equality
		//--------------------------------------------------
		private static bool isNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }

		public static bool operator ==(Object a, Object b) {
			bool an = isNull(a), bn = isNull(b);
			if(an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object exists) { return !isNull(exists); }

		//--------------------------------------------------
		// Instantiate
		//--------------------------------------------------
		public static Object Instantiate(Object original) {
			return cloneObject(original, false, default(Vector3), default(Quaternion));
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			return cloneObject(original, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object {
			return (T)cloneObject(original, false, default(Vector3), default(Quaternion));
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return (T)cloneObject(original, true, position, rotation);
		}

		private static Object cloneObject(Object original, bool place, Vector3 position, Quaternion rotation) {
			if(original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			if(srcGo == null && original is Component) srcGo = ((Component)original).gameObject;
			if(srcGo == null) {
				Object copy = (Object)original.MemberwiseClone();
				copy._destroyed = false;
				copy._instanceId = 0;
				copyFields(original, copy, original.GetType(), typeof(Object), null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = cloneHierarchy(srcGo, map);
			foreach(var pair in map) {
				if(pair.Key is Component && !(pair.Key is Transform)) copyFields(pair.Key, pair.Value, pair.Key.GetType(), null, map);
			}
			clone.name = srcGo.name + "(Clone)";
			if(!place && srcGo.transform._parent != null) {
				place = true;
				position = srcGo.transform.position;
				rotation = srcGo.transform.rotation;
			}
			if(place) {
				clone.transform.position = position;
				clone.transform.rotation = rotation;
			}
			if(clone.isLive) EngineRuntime.propagate(clone, true);
			return original is GameObject ? clone : map[original];
		}

		/// <summary>Builds the clone's objects, transforms and blank components; no message is sent yet.</summary>
		private static GameObject cloneHierarchy(GameObject src, Dictionary<Object, Object> map) {
			var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			go._activeSelf = src._activeSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			go.hideFlags = src.hideFlags;
			src.transform.copyTo(go.transform);
			map[src] = go;
			map[src.transform] = go.transform;
			foreach(Component c in src._components) {
				if(c is Transform) continue;
				Component nc = go.attach(c.GetType());
				map[c] = nc;
			}
			foreach(Transform child in src.transform._children) {
				GameObject nchild = cloneHierarchy(child.gameObject, map);
				nchild.transform.attachTo(go.transform);
			}
			return go;
		}

		/// <summary>Copies the instance fields declared below <paramref name="stop"/> (or below the core's base classes).</summary>
		private static void copyFields(object src, object dst, Type type, Type stop, Dictionary<Object, Object> map) {
			for(Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType) {
				if(stop == null && (t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component))) {
					if(t == typeof(Behaviour)) ((Behaviour)dst)._enabled = ((Behaviour)src)._enabled;
					continue;
				}
				// Every instance field is copied here, private and [NonSerialized] ones included,
				// whereas Unity's Instantiate carries over only serialized fields, so that in
				// Unity the other fields keep the values a new component starts with.
				foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					f.SetValue(dst, copyValue(f.GetValue(src), map, 0));
				}
			}
		}

		/// <summary>Copies a field value as the engine's serializer would: arrays, lists and serializable
		/// game classes are copied, references into the cloned hierarchy point to the clones.</summary>
		private static object copyValue(object v, Dictionary<Object, Object> map, int depth) {
			if(v == null) return null;
			if(v is Object o) {
				Object m;
				return map != null && map.TryGetValue(o, out m) ? m : v;
			}
			Type t = v.GetType();
			if(t.IsPrimitive || t.IsEnum || v is string || v is Delegate || depth > 8) return v;
			if(v is Array a) {
				var c = (Array)a.Clone();
				Type et = t.GetElementType();
				if(!et.IsPrimitive && !et.IsEnum && et != typeof(string)) {
					for(int i = 0; i < c.Length; i++) c.SetValue(copyValue(a.GetValue(i), map, depth + 1), i);
				}
				return c;
			}
			if(t.IsGenericType) {
				Type g = t.GetGenericTypeDefinition();
				if(g == typeof(List<>)) {
					var src = (IList)v;
					var list = (IList)Activator.CreateInstance(t, src.Count);
					foreach(object item in src) list.Add(copyValue(item, map, depth + 1));
					return list;
				}
				// These collections are copied shallowly into a new instance here, whereas Unity
				// does not serialize them, so in Unity a clone's field holds whatever its
				// initializer gives.
				if(g == typeof(Dictionary<,>) || g == typeof(HashSet<>) || g == typeof(Queue<>) || g == typeof(Stack<>)) return Activator.CreateInstance(t, v);
			}
			if(t.IsSerializable && t.Namespace?.StartsWith("System") != true && t.Assembly != typeof(object).Assembly) {
				object c = s_memberwiseClone.Invoke(v, null);
				for(Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType) {
					foreach(FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						f.SetValue(c, copyValue(f.GetValue(c), map, depth + 1));
					}
				}
				return c;
			}
			return v;
		}

		private static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		//--------------------------------------------------
		// Destroy
		//--------------------------------------------------
		/// <summary>Destroys the object at the end of the frame.</summary>
		public static void Destroy(Object obj) {
			if(obj == null) return;
			EngineRuntime.s_pendingDestroy.Add(obj);
		}

		public static void DestroyImmediate(Object obj) {
			if(obj == null) return;
			EngineRuntime.destroyNow(obj);
		}

		/// <summary>Keeps the root object across scene loads.</summary>
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject;
			if(go == null && target is Component) go = ((Component)target).gameObject;
			if(go == null) return;
			if(!ReferenceEquals(go.transform.parent, null)) {
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go._scene = SceneManagement.SceneManager.dontDestroyScene;
		}

		//--------------------------------------------------
		// Find
		//--------------------------------------------------
		public static Object FindObjectOfType(Type type) {
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object {
			return (T)FindObjectOfType(typeof(T));
		}

		/// <summary>Live objects (active, in a loaded scene) of the type: GameObjects or components.</summary>
		public static Object[] FindObjectsOfType(Type type) {
			var result = new List<Object>();
			foreach(GameObject go in EngineRuntime.s_objects) {
				if(!go.isLive) continue;
				if(type.IsInstanceOfType(go)) result.Add(go);
				foreach(Component c in go._components) {
					if(!c._destroyed && type.IsInstanceOfType(c)) result.Add(c);
				}
			}
			return result.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			Object[] found = FindObjectsOfType(typeof(T));
			var result = new T[found.Length];
			for(int i = 0; i < found.Length; i++) result[i] = (T)found[i];
			return result;
		}
	}
}
