// Stand-in for the engine's WWW and Resources: local file reads and blank resources.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>Reads a file:// URL (or a plain path) at once; error holds the message when it fails.</summary>
	public class WWW : CustomYieldInstruction
	{
		private readonly byte[] _bytes;

		public WWW(string url)
		{
			string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url;
			try {
				_bytes = File.ReadAllBytes(path);
			} catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException) {
				_bytes = new byte[0];
				error = "Cannot connect to destination host: " + e.Message;
			}
		}

		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public string error { get; private set; }
		public byte[] bytes { get { return _bytes; } }
		public override bool keepWaiting { get { return false; } }
	}

	//---------------------------------------------------------------------------
	// Resources
	//---------------------------------------------------------------------------
	/// <summary>The build's Resources folder holds no data here: a load gives one blank object of the asked type per path.</summary>
	public static class Resources
	{
		private static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		/// <summary>Null for a type that cannot be made blank (abstract, components, GameObject).</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type t = systemTypeInstance;
			if (t.IsAbstract || t == typeof(Object) || t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) { return null; }
			string key = t.FullName + "|" + path;
			Object o;
			if (_loaded.TryGetValue(key, out o) && o != null) { return o; }
			o = (Object)Activator.CreateInstance(t, true);
			o.name = path.Substring(path.LastIndexOf('/') + 1);
			_loaded[key] = o;
			return o;
		}

		/// <summary>Forgets the asset; the next load makes it again.</summary>
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> kv in _loaded) {
				if (ReferenceEquals(kv.Value, assetToUnload)) { _loaded.Remove(kv.Key); break; }
			}
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }

		internal static void resetState() { _loaded.Clear(); }
	}
}
