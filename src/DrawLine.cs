/*
 * Draws line segments with immediate-mode GL after the camera renders, in edit mode as well as
 * play mode, using the assigned material tinted with the chosen color. Vertices are read in world
 * space or in the object's local space depending on the flag, and are joined either as one
 * connected strip or as separate pairs.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DrawLine : MonoBehaviour {
	private const int DEFAULT_VERTEX_COUNT = 2;

	[SerializeField] private Material _material;
	[SerializeField] private bool _useWorldSpace;
	[SerializeField] private MODE _mode;
	[SerializeField] private Vector3[] _vertices = new Vector3[DEFAULT_VERTEX_COUNT];
	[SerializeField] private Color _color = Color.white;

	public Vector3[] vertices {
		get { return _vertices; }
		set { _vertices = value; }
	}

	public Material material {
		get { return _material; }
		set { _material = value; }
	}

	public Color color {
		get { return _color; }
		set { _color = value; }
	}

	public bool useWorldSpace {
		get { return _useWorldSpace; }
		set { _useWorldSpace = value; }
	}

	public MODE mode {
		get { return _mode; }
		set { _mode = value; }
	}

	private void OnRenderObject() {
		if(_vertices == null) return;
		// A line needs two points, so fewer vertices, or a missing material, means nothing is
		// drawn.
		if(_vertices.Length < DEFAULT_VERTEX_COUNT) return;
		if(_material == null) return;

		var matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one); // default : world
		// Local space is built from position, rotation and lossyScale.
		if(_useWorldSpace == false) matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);

		GL.PushMatrix();
		GL.MultMatrix(matrix);

		// The color is written onto the material itself before SetPass(0) activates its first
		// pass.
		_material.color = _color;
		_material.SetPass(0);

		for(int i = 0; i < _vertices.Length - 1; ++i) {
			// In LIST mode odd i are skipped: 5 vertices draw (0,1) and (2,3), leaving vertex 4
			// unused, while STRIP draws (0,1), (1,2), (2,3) and (3,4).
			if(_mode == MODE.LIST && i % 2 == 1) continue;
			GL.Begin(GL.LINES);

			GL.Color(_color);
			GL.Vertex(_vertices[i]);
			GL.Vertex(_vertices[i + 1]);

			GL.End();
		}

		GL.PopMatrix();
	}

	public enum MODE {
		STRIP, //begin x1 x2 x3 ... end
		LIST,  //x1 x2 x3 x4, x5 x6 x7 x8, ...
	}
}
