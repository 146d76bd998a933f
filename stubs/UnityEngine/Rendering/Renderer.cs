// Stand-in for the engine's Renderer family and MeshFilter: materials and flags kept, nothing drawn.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
	public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
	public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
}

namespace UnityEngine
{
	/// <summary>Holds the materials of a drawn object. Reading material(s) first makes this renderer its own copies, as the engine does.</summary>
	public class Renderer : Component
	{
		Material[] _materials = new Material[0];
		bool _instanced;

		public Renderer() { }

		public bool enabled { get; set; } = true;
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set { setFirst(value); _instanced = false; }
		}
		public Material[] sharedMaterials
		{
			get { return (Material[])_materials.Clone(); }
			set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); _instanced = false; }
		}
		public Material material
		{
			get { instantiate(); return sharedMaterial; }
			set { setFirst(value); _instanced = true; }
		}
		public Material[] materials
		{
			get { instantiate(); return (Material[])_materials.Clone(); }
			set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); _instanced = true; }
		}

		void setFirst(Material value)
		{
			if (_materials.Length == 0) { _materials = new Material[1]; }
			_materials[0] = value;
		}

		/// <summary>Replaces the shared materials by copies named "(Instance)", once.</summary>
		void instantiate()
		{
			if (_instanced) { return; }
			_instanced = true;
			for (int i = 0; i < _materials.Length; ++i) {
				Material shared = _materials[i];
				if (shared == null) { continue; }
				_materials[i] = new Material(shared) { name = shared.name + " (Instance)" };
			}
		}
	}

	public class MeshRenderer : Renderer
	{
		public MeshRenderer() { }
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public SkinnedMeshRenderer() { }
		public Mesh sharedMesh { get; set; }
	}

	public class MeshFilter : Component
	{
		public MeshFilter() { }
		/// <summary>
		/// The engine's MeshFilter also has a mesh property that hands out a copy of the shared
		/// mesh on first read, while this stub has only sharedMesh.
		/// </summary>
		public Mesh sharedMesh { get; set; }
	}
}
