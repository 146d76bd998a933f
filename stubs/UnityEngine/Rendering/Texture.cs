// Stand-in for the engine's Texture, RenderTexture, Sprite and TextMesh: sizes, names and text, no pixels.
namespace UnityEngine
{
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9 }
	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

	/// <summary>A texture of a size.</summary>
	public class Texture : Object
	{
		public Texture() { }
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	/// <summary>A render target: width, height and depth-buffer bits.</summary>
	public class RenderTexture : Texture
	{
		public RenderTexture() { }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
		public int depth { get; set; }
		public bool enableRandomWrite { get; set; }
		/// <summary>Samples per pixel (1: none).</summary>
		public int antiAliasing { get; set; } = 1;
	}

	/// <summary>A picture from a texture; art placeholders carry only a name.</summary>
	public class Sprite : Object
	{
		public Sprite() { }
		public Rect rect { get; set; }
	}

	/// <summary>Text shown in the 3D world; kept, not drawn.</summary>
	public class TextMesh : Component
	{
		public TextMesh() { }
		public string text { get; set; } = "";
	}
}
