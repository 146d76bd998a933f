// Stand-in for the engine's post-processing package: the behaviour, its profile and models as plain settings.
namespace UnityEngine.PostProcessing
{
	/// <summary>The camera's post-processing stack; nothing is rendered. It holds a profile of its own, as a scene's does.</summary>
	public class PostProcessingBehaviour : MonoBehaviour
	{
		public PostProcessingProfile profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
	}

	/// <summary>The settings of each effect.</summary>
	public class PostProcessingProfile : ScriptableObject
	{
		public ColorGradingModel colorGrading = new ColorGradingModel();
	}

	public abstract class PostProcessingModel
	{
		public bool enabled { get; set; }
	}

	public class ColorGradingModel : PostProcessingModel
	{
	}

	public static class GraphicsUtils
	{
		/// <summary>Destroys the object now (no-op for null).</summary>
		public static void Destroy(Object obj)
		{
			if (obj != null) { Object.DestroyImmediate(obj); }
		}
	}
}
