// Stand-in for the engine's Graphics, GL, ComputeBuffer, QualitySettings and SystemInfo: calls accepted, nothing drawn.
using System;

namespace UnityEngine
{
	public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

	/// <summary>Draw calls: nothing is drawn.</summary>
	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows, bool useLightProbes = true) { }
		public static void DrawProcedural(MeshTopology topology, int vertexCount, int instanceCount = 1) { }
	}

	/// <summary>Immediate-mode drawing: nothing is drawn.</summary>
	public static class GL
	{
		public const int LINES = 1;
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void MultMatrix(Matrix4x4 m) { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { }
	}

	/// <summary>A GPU buffer of count elements of stride bytes; SetData keeps a copy.</summary>
	public class ComputeBuffer : IDisposable
	{
		Array _data;

		public ComputeBuffer(int count, int stride)
		{
			if (count <= 0 || stride <= 0) { throw new ArgumentException("ComputeBuffer: count and stride must be positive"); }
			this.count = count;
			this.stride = stride;
		}

		public int count { get; private set; }
		public int stride { get; private set; }

		/// <summary>Copies up to count elements.</summary>
		public void SetData(Array data)
		{
			if (data == null) { throw new ArgumentNullException("data"); }
			int n = Math.Min(count, data.Length);
			_data = Array.CreateInstance(data.GetType().GetElementType(), n);
			Array.Copy(data, _data, n);
		}

		public void Release() { _data = null; }
		public void Dispose() { Release(); }
	}

	/// <summary>Quality settings kept as set.</summary>
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
		public static int masterTextureLimit { get; set; }
		public static float shadowDistance { get; set; } = 150f;
		public static ColorSpace activeColorSpace { get { return ColorSpace.Gamma; } }

		/// <summary>Back to the defaults (for EngineRuntime.reset).</summary>
		internal static void resetState() { vSyncCount = 1; antiAliasing = 0; masterTextureLimit = 0; shadowDistance = 150f; }
	}
}
