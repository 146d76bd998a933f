// Stand-in for the standard image-effect scripts: their components and material set-up, no rendering.
namespace UnityStandardAssets.ImageEffects
{
	using UnityEngine;

	/// <summary>An image effect driven by one shader; its material is made on first use.</summary>
	public class ImageEffectBase : MonoBehaviour
	{
		public Shader shader;
		Material _material;

		protected Material material
		{
			get {
				if (_material == null) { _material = new Material(shader) { hideFlags = HideFlags.HideAndDontSave }; }
				return _material;
			}
		}
	}

	public static class ImageEffects
	{
		/// <summary>Draws the source into the destination with a twist: nothing is drawn.</summary>
		public static void RenderDistortion(Material material, RenderTexture source, RenderTexture destination, float angle, Vector2 center, Vector2 radius) { }
	}

	public class Bloom : MonoBehaviour { }
	public class VignetteAndChromaticAberration : MonoBehaviour { }
	public class ColorCorrectionLookupNew : MonoBehaviour { }
}
