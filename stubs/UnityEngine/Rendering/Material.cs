// Stand-in for the engine's Material, Shader and MaterialPropertyBlock: property values kept in dictionaries.
using System.Collections.Generic;

namespace UnityEngine
{
	//---------------------------------------------------------------------------
	// Shader
	//---------------------------------------------------------------------------
	/// <summary>A shader known by name only.</summary>
	public class Shader : Object
	{
		static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> _found = new Dictionary<string, Shader>();

		public Shader() { }

		/// <summary>The shader of that name (the same object for the same name).</summary>
		public static Shader Find(string name)
		{
			if (name == null) { return null; }
			Shader shader;
			if (!_found.TryGetValue(name, out shader) || shader == null) {
				shader = new Shader { name = name };
				_found[name] = shader;
			}
			return shader;
		}

		/// <summary>A stable id for a property name, counted from 1 in order of first use.</summary>
		public static int PropertyToID(string name)
		{
			if (name == null) { name = ""; }
			int id;
			if (!_ids.TryGetValue(name, out id)) {
				id = _ids.Count + 1;
				_ids.Add(name, id);
			}
			return id;
		}
	}

	//---------------------------------------------------------------------------
	// Material
	//---------------------------------------------------------------------------
	/// <summary>A shader and the property values set on it, keyed by property id.</summary>
	public class Material : Object
	{
		Dictionary<int, object> _values = new Dictionary<int, object>();
		HashSet<string> _keywords = new HashSet<string>();
		Dictionary<string, string> _tags = new Dictionary<string, string>();
		int _renderQueue = -1;

		public Material() { }
		public Material(Shader shader) { this.shader = shader; }
		/// <summary>A copy of the source: shader, values, keywords, tags, queue and name.</summary>
		public Material(Material source)
		{
			if (source == null) { return; }
			name = source.name;
			shader = source.shader;
			copyFrom(source);
		}

		public Shader shader { get; set; }
		/// <summary>The queue set on the material, or the shader's default (2000) when never set.</summary>
		public int renderQueue { get { return _renderQueue < 0 ? 2000 : _renderQueue; } set { _renderQueue = value; } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return get<Texture>(Shader.PropertyToID("_MainTex")); } set { _values[Shader.PropertyToID("_MainTex")] = value; } }

		void copyFrom(Material source)
		{
			_values = new Dictionary<int, object>(source._values);
			_keywords = new HashSet<string>(source._keywords);
			_tags = new Dictionary<string, string>(source._tags);
			_renderQueue = source._renderQueue;
		}

		T get<T>(int id)
		{
			object value;
			return _values.TryGetValue(id, out value) && value is T ? (T)value : default(T);
		}

		//---------------------------------------------------------------------------
		// properties
		//---------------------------------------------------------------------------
		/// <summary>True once a value has been set for the property.</summary>
		public bool HasProperty(string name) { return _values.ContainsKey(Shader.PropertyToID(name)); }
		public bool HasProperty(int nameID) { return _values.ContainsKey(nameID); }

		public void SetFloat(string name, float value) { _values[Shader.PropertyToID(name)] = value; }
		public void SetFloat(int nameID, float value) { _values[nameID] = value; }
		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID)
		{
			object value;
			if (!_values.TryGetValue(nameID, out value)) { return 0f; }
			return value is int ? (int)value : value is float ? (float)value : 0f;
		}
		public void SetInt(string name, int value) { SetFloat(name, value); }
		public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
		public void SetColor(string name, Color value) { _values[Shader.PropertyToID(name)] = value; }
		public void SetColor(int nameID, Color value) { _values[nameID] = value; }
		public Color GetColor(string name) { return get<Color>(Shader.PropertyToID(name)); }
		public Color GetColor(int nameID) { return get<Color>(nameID); }
		public void SetBuffer(string name, ComputeBuffer value) { _values[Shader.PropertyToID(name)] = value; }
		public void SetBuffer(int nameID, ComputeBuffer value) { _values[nameID] = value; }

		/// <summary>Kept as the property name with "_ST" as the engine does: (scale.x, scale.y, offset.x, offset.y).</summary>
		public void SetTextureOffset(string name, Vector2 value)
		{
			Vector4 st = textureST(name);
			_values[Shader.PropertyToID(name + "_ST")] = new Vector4(st.x, st.y, value.x, value.y);
		}
		public void SetTextureScale(string name, Vector2 value)
		{
			Vector4 st = textureST(name);
			_values[Shader.PropertyToID(name + "_ST")] = new Vector4(value.x, value.y, st.z, st.w);
		}
		Vector4 textureST(string name)
		{
			object value;
			return _values.TryGetValue(Shader.PropertyToID(name + "_ST"), out value) ? (Vector4)value : new Vector4(1f, 1f, 0f, 0f);
		}

		//---------------------------------------------------------------------------
		// keywords, tags, passes
		//---------------------------------------------------------------------------
		public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
		public void SetOverrideTag(string tag, string value) { _tags[tag] = value; }
		/// <summary>Takes the values, keywords, tags and queue of another material (its shader stays).</summary>
		public void CopyPropertiesFromMaterial(Material mat) { if (mat != null) { copyFrom(mat); } }
		/// <summary>Nothing is drawn; true as the pass exists.</summary>
		public bool SetPass(int pass) { return true; }
	}

	//---------------------------------------------------------------------------
	// MaterialPropertyBlock
	//---------------------------------------------------------------------------
	/// <summary>Per-draw property overrides (the scripts only pass it along).</summary>
	public class MaterialPropertyBlock
	{
	}
}
