// Stand-in for a scene's (or asset's) wiring: blank placeholders for the serialized references that nothing sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static partial class EngineRuntime {
		/// <summary>Fills a scene part that a scene's layout code adds, as a loaded scene's parts are filled.</summary>
		public static void fillPlaceholders(Component part) {
			Placeholders.fill(part);
		}
	}

	/// <summary>
	/// Fills the null serialized references of an object: a component field gets a new child GameObject holding
	/// that component, a GameObject field a new child, an art field a blank instance. Arrays and lists keep their
	/// length (null ones become empty); their empty slots are filled. Placeholders are filled in turn, down to
	/// MAX_DEPTH, never with a type already on the path: a reference to such a game type is the object on the
	/// path that holds it, as a scene's parts refer back to the script that owns them.
	/// </summary>
	internal static class Placeholders {
		private const int MAX_DEPTH = 4;
		private const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>Fills <paramref name="target"/>; new objects go under its transform when it is a component.</summary>
		internal static void fill(object target) {
			fill(target, (target as Component)?.transform, 0, new List<object>());
		}

		private static void fill(object target, Transform parent, int depth, List<object> path) {
			if(target == null || depth >= MAX_DEPTH) return;
			path.Add(target);
			foreach(FieldInfo f in serializedFields(target.GetType())) {
				Type ft = f.FieldType;
				object v = f.GetValue(target);
				if(ft.IsArray || isList(ft)) {
					Type et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
					if(!isObject(et) && !isPlain(et)) continue;
					if(v == null) {
						f.SetValue(target, ft.IsArray ? Array.CreateInstance(et, 0) : Activator.CreateInstance(ft));
						continue;
					}
					var list = (IList)v;
					for(int i = 0; i < list.Count; i++) {
						object cur = list[i];
						object e = fillValue(et, cur, f.Name + "_" + i, parent, depth, path);
						if(!ReferenceEquals(e, cur) || et.IsValueType) list[i] = e;
					}
				} else if(isObject(ft) || isPlain(ft)) {
					object e = fillValue(ft, v, f.Name, parent, depth, path);
					if(!ReferenceEquals(e, v) || ft.IsValueType) f.SetValue(target, e);
				}
			}
			path.RemoveAt(path.Count - 1);
		}

		/// <summary>The value to keep in a slot: a placeholder for a missing reference, the filled plain value otherwise.</summary>
		private static object fillValue(Type type, object v, string name, Transform parent, int depth, List<object> path) {
			if(isObject(type)) {
				if(v as Object != null) return v;
				return make(type, name, parent, depth, path) ?? v;
			}
			// The engine's serializer never leaves a serializable class field null.
			if(v == null && !type.IsValueType && !type.IsAbstract && !onPath(path, type) && type.GetConstructor(FIELDS & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null) v = Activator.CreateInstance(type, true);
			if(v == null || onPath(path, v.GetType())) return v;
			fill(v, parent, depth + 1, path);
			return v;
		}

		private static Object make(Type t, string name, Transform parent, int depth, List<object> path) {
			Object owner = t.Assembly == typeof(Object).Assembly ? null : path.FindLast(o => o is Object && t.IsInstanceOfType(o)) as Object;
			if(owner != null) return owner;
			if(t.IsAbstract || t.ContainsGenericParameters || onPath(path, t) || t == typeof(Object)) return null;
			try {
				// A scene holds one event system: every reference to it, or to its input module, is that one.
				if(typeof(EventSystems.EventSystem).IsAssignableFrom(t) || typeof(EventSystems.BaseInputModule).IsAssignableFrom(t)) {
					Object shared = Object.FindObjectOfType(t);
					if(shared != null) return shared;
				}
				if(t == typeof(GameObject)) return newChild(name, parent, false);
				if(typeof(Component).IsAssignableFrom(t)) {
					if(t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return null;
					GameObject go = newChild(name, parent, t == typeof(RectTransform) || parent is RectTransform);
					if(typeof(Transform).IsAssignableFrom(t)) return go.transform;
					go._activeSelf = false;
					Component c = go.AddComponent(t);
					fill(c, go.transform, depth + 1, path);
					go.SetActive(true);
					return c;
				}
				if(typeof(ScriptableObject).IsAssignableFrom(t) || t.GetConstructor(FIELDS & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) == null) return null;
				return (Object)Activator.CreateInstance(t, true);
			} catch(Exception e) {
				Debug.LogException(e);
				return null;
			}
		}

		/// <summary>A child of <paramref name="parent"/>; without one (an asset's reference) an asset of its own.</summary>
		private static GameObject newChild(string name, Transform parent, bool rect) {
			var go = new GameObject(name, rect ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			if(parent != null) go._transform.attachTo(parent);
			else go._asset = true;
			return go;
		}

		//--------------------------------------------------
		// serialized fields
		//--------------------------------------------------
		/// <summary>Public or [SerializeField] instance fields, not readonly, not [NonSerialized], declared below the core's base classes.</summary>
		private static IEnumerable<FieldInfo> serializedFields(Type type) {
			for(Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
				&& t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType) {
				foreach(FieldInfo f in t.GetFields(FIELDS)) {
					if(f.IsInitOnly || f.IsNotSerialized) continue;
					if(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
				}
			}
		}

		private static bool onPath(List<object> path, Type t) { return path.Exists(o => o.GetType() == t); }

		private static bool isObject(Type t) { return typeof(Object).IsAssignableFrom(t); }

		private static bool isList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		/// <summary>A [Serializable] class or struct of the game or the stand-ins.</summary>
		private static bool isPlain(Type t) {
			return t.IsSerializable && !t.IsPrimitive && !t.IsEnum && !t.IsArray && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t)
				&& t.Assembly != typeof(object).Assembly && t.Namespace?.StartsWith("System") != true;
		}
	}
}
