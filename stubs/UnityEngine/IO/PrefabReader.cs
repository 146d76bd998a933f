// Stand-in for the engine's asset deserialization: builds prefab templates and data assets from a bundle's JSON entries.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Prefab entry: {"name": "...", "active": true, "tag": "...", "components": ["TypeName", ...],
	/// "fields": {"TypeName": {serialized fields}}, "children": [same shape]}. A string given for an
	/// engine-object field names a child path in the prefab ("" the root) or else an asset of the bundle;
	/// a JSON object given for one is an embedded ScriptableObject, or an art object set by its properties
	/// (a Mesh with its vertices and triangles); "$type" names its type.
	/// </summary>
	internal static class PrefabReader
	{
		private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

		//---------------------------------------------------------------------------
		// prefabs
		//---------------------------------------------------------------------------
		/// <summary>An asset GameObject tree (never live, in no scene); Instantiate clones it.</summary>
		internal static GameObject build(byte[] data, string fileName, AssetBundle bundle)
		{
			using (JsonDocument doc = JsonDocument.Parse(data)) {
				List<KeyValuePair<Component, JsonElement>> filled = new List<KeyValuePair<Component, JsonElement>>();
				List<Component> all = new List<Component>();
				GameObject root = makeNode(doc.RootElement, null, fileName, filled, all);
				Func<JsonElement, Type, Object> refs = (v, t) => resolve(v, t, bundle, root);
				foreach (KeyValuePair<Component, JsonElement> kv in filled) { JsonUtility.fill(kv.Key, kv.Value, refs); }
				foreach (Component c in all) {
					JsonUtility.complete(c);
					Placeholders.fill(c);
				}
				return root;
			}
		}

		private static GameObject makeNode(JsonElement n, Transform parent, string defaultName, List<KeyValuePair<Component, JsonElement>> filled, List<Component> all)
		{
			List<string> names = new List<string>();
			JsonElement x;
			if (n.TryGetProperty("components", out x)) { foreach (JsonElement c in x.EnumerateArray()) { names.Add(c.GetString()); } }
			string name = n.TryGetProperty("name", out x) ? x.GetString() : defaultName;
			GameObject go = new GameObject(name, names.Contains("RectTransform") ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			if (parent == null) { go._asset = true; } else { go._transform.attachTo(parent); }
			if (n.TryGetProperty("active", out x) && x.ValueKind == JsonValueKind.False) { go._activeSelf = false; }
			if (n.TryGetProperty("tag", out x)) { go.tag = x.GetString(); }
			JsonElement fields;
			bool hasFields = n.TryGetProperty("fields", out fields) && fields.ValueKind == JsonValueKind.Object;
			foreach (string typeName in names) {
				Type t = findType(typeName);
				if (t == null || !typeof(Component).IsAssignableFrom(t)) {
					Debug.LogWarning("The prefab '" + name + "' names an unknown component type '" + typeName + "'.");
					continue;
				}
				Component c = typeof(Transform).IsAssignableFrom(t) ? go.transform : go.GetComponent(t) ?? go.AddComponent(t);
				if (!(c is Transform) && !all.Contains(c)) { all.Add(c); }
				if (hasFields && fields.TryGetProperty(typeName, out x)) { filled.Add(new KeyValuePair<Component, JsonElement>(c, x)); }
			}
			if (n.TryGetProperty("children", out x)) {
				foreach (JsonElement child in x.EnumerateArray()) { makeNode(child, go.transform, "GameObject", filled, all); }
			}
			return go;
		}

		//---------------------------------------------------------------------------
		// data assets and references
		//---------------------------------------------------------------------------
		internal static ScriptableObject createScriptable(Type t, JsonElement json, AssetBundle bundle, GameObject prefabRoot)
		{
			ScriptableObject so = ScriptableObject.CreateInstance(t);
			JsonUtility.fill(so, json, (v, ft) => resolve(v, ft, bundle, prefabRoot));
			JsonUtility.complete(so);
			return so;
		}

		private static Object resolve(JsonElement v, Type t, AssetBundle bundle, GameObject prefabRoot)
		{
			if (v.ValueKind == JsonValueKind.String) {
				string s = v.GetString();
				Transform tr = prefabRoot == null ? null : (s == "" ? prefabRoot.transform : prefabRoot.transform.Find(s));
				if (tr != null) {
					if (t.IsAssignableFrom(typeof(GameObject))) { return tr.gameObject; }
					if (typeof(Component).IsAssignableFrom(t)) { return tr.GetComponent(t); }
				}
				return bundle != null ? bundle.LoadAsset(s, t) : null;
			}
			if (v.ValueKind == JsonValueKind.Object) {
				JsonElement tn;
				Type ct = v.TryGetProperty("$type", out tn) ? findType(tn.GetString()) : t;
				if (ct != null && t.IsAssignableFrom(ct) && typeof(ScriptableObject).IsAssignableFrom(ct) && !ct.IsAbstract) {
					return createScriptable(ct, v, bundle, prefabRoot);
				}
				// an embedded art object (a Mesh with its vertices...): a blank one with the given properties
				if (ct != null && t.IsAssignableFrom(ct) && !ct.IsAbstract && !typeof(Component).IsAssignableFrom(ct) && ct != typeof(GameObject) && ct.GetConstructor(Type.EmptyTypes) != null) {
					Object art = (Object)Activator.CreateInstance(ct);
					JsonUtility.fill(art, v, (x, xt) => resolve(x, xt, bundle, prefabRoot));
					return art;
				}
			}
			return null;
		}

		/// <summary>A type by full or short name across the loaded assemblies; engine-object types win.</summary>
		internal static Type findType(string name)
		{
			Type found;
			if (string.IsNullOrEmpty(name)) { return null; }
			if (_types.TryGetValue(name, out found)) { return found; }
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				string an = a.GetName().Name;
				if (an.StartsWith("System") || an.StartsWith("Microsoft") || an == "netstandard" || an == "mscorlib") { continue; }
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types) {
					if (t == null || (t.FullName != name && t.Name != name)) { continue; }
					bool better = found == null || (t.FullName == name && found.FullName != name)
						|| (found.FullName != name && typeof(Object).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(found));
					if (better) { found = t; }
				}
			}
			if (found != null) { _types[name] = found; }
			return found;
		}
	}
}
