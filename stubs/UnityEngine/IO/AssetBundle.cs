// Stand-in for the engine's AssetBundle, AssetBundleRequest, AssetBundleManifest and TextAsset: bundles read from the host's zip format.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>Text or binary data asset.</summary>
	public class TextAsset : Object
	{
		private byte[] _bytes = new byte[0];

		public TextAsset() { }
		internal TextAsset(byte[] bytes, string name) { _bytes = bytes; this.name = name; }

		public string text { get { return Encoding.UTF8.GetString(_bytes); } }
		public byte[] bytes { get { return _bytes; } }
	}

	/// <summary>An asset load; the stand-in's loads finish at once.</summary>
	public class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest(Object[] assets) { allAssets = assets; isDone = true; progress = 1f; }

		public Object asset { get { return allAssets.Length > 0 ? allAssets[0] : null; } }
		public Object[] allAssets { get; private set; }
	}

	/// <summary>Bundle names and their dependencies, from a JSON entry {"bundles": {"name": ["dep", ...], ...}}.</summary>
	public class AssetBundleManifest : Object
	{
		private readonly Dictionary<string, string[]> _bundles = new Dictionary<string, string[]>();

		internal AssetBundleManifest(JsonElement root)
		{
			JsonElement bundles;
			if (!root.TryGetProperty("bundles", out bundles) || bundles.ValueKind != JsonValueKind.Object) { return; }
			foreach (JsonProperty p in bundles.EnumerateObject()) {
				_bundles[p.Name] = p.Value.ValueKind == JsonValueKind.Array ? p.Value.EnumerateArray().Select(e => e.GetString()).ToArray() : new string[0];
			}
		}

		/// <summary>The bundles with a variant: names "file.variant".</summary>
		public string[] GetAllAssetBundlesWithVariant() { return _bundles.Keys.Where(n => n.Contains('.')).ToArray(); }
		private string[] direct(string assetBundleName) { string[] d; return _bundles.TryGetValue(assetBundleName, out d) ? (string[])d.Clone() : new string[0]; }

		/// <summary>Direct and indirect dependencies, each once, nearest first.</summary>
		public string[] GetAllDependencies(string assetBundleName)
		{
			List<string> result = new List<string>();
			Queue<string> open = new Queue<string>(direct(assetBundleName));
			while (open.Count > 0) {
				string n = open.Dequeue();
				if (n == assetBundleName || result.Contains(n)) { continue; }
				result.Add(n);
				foreach (string d in direct(n)) { open.Enqueue(d); }
			}
			return result.ToArray();
		}
	}

	//---------------------------------------------------------------------------
	// AssetBundle
	//---------------------------------------------------------------------------
	/// <summary>
	/// A zip of assets; an entry's asset name is its path without extension, and a name matches an entry
	/// by its path or its file name, with or without extension, or by the asset's full path (one that
	/// ends in "/" and its path with extension), ignoring case. By extension: .json is a
	/// data asset (a ScriptableObject filled from it, a TextAsset, or the manifest), .prefab a template
	/// GameObject tree, .txt/.bytes/.csv/.xml a TextAsset, .unity a scene (one that is not empty is a prefab tree
	/// that loading the scene makes), anything else a blank object of the asked type.
	/// Each asset is made once per asked type.
	/// </summary>
	public class AssetBundle : Object
	{
		private static readonly string[] TEXT_EXTS = { ".txt", ".bytes", ".csv", ".xml" };
		private static readonly Dictionary<string, string> ART_TYPES = new Dictionary<string, string> {
			{ ".png", "Texture2D" }, { ".jpg", "Texture2D" }, { ".tga", "Texture2D" }, { ".psd", "Texture2D" },
			{ ".wav", "AudioClip" }, { ".ogg", "AudioClip" }, { ".mp3", "AudioClip" }, { ".anim", "AnimationClip" },
			{ ".mat", "Material" }, { ".ttf", "Font" }, { ".otf", "Font" }, { ".mp4", "VideoClip" }, { ".controller", "RuntimeAnimatorController" },
		};

		private class Entry
		{
			public string path, ext, file;
			public byte[] data;
			public readonly Dictionary<Type, Object> loaded = new Dictionary<Type, Object>();
		}

		private readonly List<Entry> _entries = new List<Entry>();

		/// <summary>Reads the zip; null (and an error logged) when the data is not one.</summary>
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			try {
				AssetBundle bundle = new AssetBundle();
				using (ZipArchive zip = new ZipArchive(new MemoryStream(binary ?? new byte[0]), ZipArchiveMode.Read)) {
					foreach (ZipArchiveEntry z in zip.Entries) {
						if (z.FullName.EndsWith("/")) { continue; }
						MemoryStream ms = new MemoryStream();
						using (Stream s = z.Open()) { s.CopyTo(ms); }
						string full = z.FullName.Replace('\\', '/');
						string ext = Path.GetExtension(full).ToLowerInvariant();
						string path = full.Substring(0, full.Length - ext.Length);
						Entry e = new Entry { path = path, ext = ext, file = path.Substring(path.LastIndexOf('/') + 1), data = ms.ToArray() };
						bundle._entries.Add(e);
						// a scene that holds more than art is a prefab tree: loading the scene makes it
						if (ext == ".unity" && e.data.Length > 0) { SceneManagement.SceneManager.s_contents[e.file] = () => PrefabReader.build(e.data, e.file, bundle); }
					}
				}
				return bundle;
			} catch (InvalidDataException) {
				Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
				return null;
			}
		}

		public bool isStreamedSceneAssetBundle { get { return _entries.Count > 0 && _entries.All(e => e.ext == ".unity"); } }

		public string[] GetAllAssetNames() { return _entries.Select(e => e.path).ToArray(); }
		public bool Contains(string name) { return find(name) != null; }

		private Entry find(string name)
		{
			if (name == null) { return null; }
			foreach (Entry e in _entries) {
				if (eq(name, e.path) || eq(name, e.path + e.ext) || eq(name, e.file) || eq(name, e.file + e.ext)) { return e; }
			}
			return _entries.FirstOrDefault(e => name.EndsWith("/" + e.path + e.ext, StringComparison.OrdinalIgnoreCase));
		}

		private static bool eq(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

		//---------------------------------------------------------------------------
		// loading
		//---------------------------------------------------------------------------
		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

		/// <summary>Null when no entry has that name or the entry cannot be the asked type.</summary>
		public Object LoadAsset(string name, Type type)
		{
			Entry e = find(name);
			return e == null ? null : load(e, type);
		}

		public Object[] LoadAllAssets() { return _entries.Select(e => load(e, typeof(Object))).Where(o => o != null).ToArray(); }

		public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			Object o = LoadAsset(name, type);
			return new AssetBundleRequest(o != null ? new[] { o } : new Object[0]);
		}

		public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest(LoadAllAssets()); }

		/// <summary>Drops the bundle; with true the assets made from it are destroyed too.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) {
				foreach (Entry e in _entries) { foreach (Object o in e.loaded.Values) { DestroyImmediate(o); } }
			}
			_entries.Clear();
			_destroyed = true;
		}

		private Object load(Entry e, Type type)
		{
			Object cached;
			if (e.loaded.TryGetValue(type, out cached) && cached != null) { return cached; }
			Object o = create(e, type);
			if (o != null) {
				if (!(o is Component) && !(o is GameObject)) { o.name = e.file; }
				e.loaded[type] = o;
			}
			return o;
		}

		private Object create(Entry e, Type type)
		{
			if (e.ext == ".json") { return createData(e, type); }
			if (e.ext == ".prefab") {
				if (typeof(Component).IsAssignableFrom(type)) { return ((GameObject)load(e, typeof(GameObject))).GetComponent(type); }
				if (!type.IsAssignableFrom(typeof(GameObject))) { return null; }
				return type != typeof(GameObject) ? load(e, typeof(GameObject)) : PrefabReader.build(e.data, e.file, this);
			}
			if (TEXT_EXTS.Contains(e.ext)) { return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(e.data, e.file) : null; }
			Type t = type;
			string artName;
			if ((t.IsAbstract || t == typeof(Object)) && ART_TYPES.TryGetValue(e.ext, out artName)) { t = PrefabReader.findType(artName); }
			if (t == null || t.IsAbstract || t == typeof(Object) || !type.IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject)) { return null; }
			return (Object)Activator.CreateInstance(t, true);
		}

		/// <summary>A .json entry as the asked type; a root "$type" names a concrete ScriptableObject type.</summary>
		private Object createData(Entry e, Type type)
		{
			using (JsonDocument doc = JsonDocument.Parse(e.data)) {
				JsonElement root = doc.RootElement;
				if (type == typeof(AssetBundleManifest)) { return root.TryGetProperty("bundles", out _) ? new AssetBundleManifest(root) : null; }
				Type t = type;
				JsonElement tn;
				if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("$type", out tn)) {
					Type declared = PrefabReader.findType(tn.GetString());
					if (declared != null && type.IsAssignableFrom(declared)) { t = declared; }
				}
				if (typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(ScriptableObject)) {
					return PrefabReader.createScriptable(t, root, this, null);
				}
				return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(e.data, e.file) : null;
			}
		}
	}
}
