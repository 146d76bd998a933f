// Stand-in for the engine's Mesh: vertex streams and sub-mesh index lists kept as arrays.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	/// <summary>Vertex data and per-sub-mesh indices; getters hand out copies as the engine does.</summary>
	public class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		Vector3[] _normals = new Vector3[0];
		Vector4[] _tangents = new Vector4[0];
		Color[] _colors = new Color[0];
		readonly List<Vector4>[] _uvs = new List<Vector4>[8];
		int[][] _indices = { new int[0] };
		MeshTopology[] _topologies = { MeshTopology.Triangles };

		public Mesh() { }

		static T[] copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

		public Vector3[] vertices { get { return copy(_vertices); } set { _vertices = copy(value); } }
		public Vector3[] normals { get { return copy(_normals); } set { _normals = copy(value); } }
		public Vector4[] tangents { get { return copy(_tangents); } set { _tangents = copy(value); } }
		public Color[] colors { get { return copy(_colors); } set { _colors = copy(value); } }
		public int vertexCount { get { return _vertices.Length; } }
		public Bounds bounds { get; set; }

		/// <summary>UV channel 0 as 2D coordinates.</summary>
		public Vector2[] uv
		{
			get {
				List<Vector4> list = _uvs[0];
				Vector2[] result = new Vector2[list == null ? 0 : list.Count];
				for (int i = 0; i < result.Length; ++i) { result[i] = new Vector2(list[i].x, list[i].y); }
				return result;
			}
			set {
				List<Vector4> list = new List<Vector4>();
				// The engine refuses a uv array whose length differs from the vertex count and
				// logs an error, while this stub stores an array of any length.
				if (value != null) { foreach (Vector2 v in value) { list.Add(new Vector4(v.x, v.y, 0f, 0f)); } }
				_uvs[0] = list;
			}
		}

		/// <summary>
		/// The engine also takes lists of Vector2 and Vector4, while this stub takes only Vector3
		/// lists and stores each with w set to 0.
		/// </summary>
		public void SetUVs(int channel, List<Vector3> uvs)
		{
			List<Vector4> list = new List<Vector4>();
			if (uvs != null) { foreach (Vector3 v in uvs) { list.Add(new Vector4(v.x, v.y, v.z, 0f)); } }
			_uvs[channel] = list;
		}

		//---------------------------------------------------------------------------
		// sub-meshes
		//---------------------------------------------------------------------------
		/// <summary>Growing adds empty triangle lists; shrinking drops the last ones.</summary>
		public int subMeshCount
		{
			get { return _indices.Length; }
			set {
				int old = _indices.Length;
				Array.Resize(ref _indices, Math.Max(0, value));
				Array.Resize(ref _topologies, _indices.Length);
				for (int i = old; i < _indices.Length; ++i) { _indices[i] = new int[0]; _topologies[i] = MeshTopology.Triangles; }
			}
		}

		/// <summary>The triangle indices of every triangle sub-mesh, one after another.</summary>
		public int[] triangles
		{
			get {
				List<int> all = new List<int>();
				for (int i = 0; i < _indices.Length; ++i) { if (_topologies[i] == MeshTopology.Triangles) { all.AddRange(_indices[i]); } }
				return all.ToArray();
			}
			set { subMeshCount = 1; SetTriangles(value, 0); }
		}

		public int[] GetTriangles(int submesh) { return _topologies[submesh] == MeshTopology.Triangles ? copy(_indices[submesh]) : new int[0]; }
		public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh); }

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			if (submesh >= _indices.Length) { subMeshCount = submesh + 1; }
			foreach (int index in indices) {
				if (index < 0 || index >= _vertices.Length) { throw new ArgumentException("Mesh.SetIndices: index " + index + " is out of bounds (vertex count " + _vertices.Length + ")"); }
			}
			_indices[submesh] = copy(indices);
			_topologies[submesh] = topology;
			recalculateBounds();
		}

		/// <summary>The box around every vertex (as SetIndices does in the engine).</summary>
		void recalculateBounds()
		{
			if (_vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 min = _vertices[0], max = _vertices[0];
			foreach (Vector3 v in _vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}
	}
}
