// Stand-in for the engine's Camera and Light: view settings kept, projection math done for real, nothing drawn.
namespace UnityEngine
{
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

	/// <summary>A light's settings.</summary>
	public class Light : Behaviour
	{
		public Light() { }
		public LightType type { get; set; } = LightType.Point;
		public float intensity { get; set; } = 1f;
		public float shadowBias { get; set; } = 0.05f;
	}

	/// <summary>A view into the world. Projections use the transform's world position and rotation; the camera looks down its forward axis.</summary>
	public class Camera : Behaviour
	{
		float? _aspect;

		public Camera() { }

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public DepthTextureMode depthTextureMode { get; set; }
		public RenderTexture targetTexture { get; set; }

		/// <summary>Width over height of the target, unless set.</summary>
		public float aspect
		{
			get { return _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
			set { _aspect = value; }
		}
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public Rect pixelRect { get { return new Rect(0f, 0f, pixelWidth, pixelHeight); } }

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get {
				foreach (Camera camera in FindObjectsOfType<Camera>()) {
					if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera")) { return camera; }
				}
				return null;
			}
		}

		//---------------------------------------------------------------------------
		// matrices
		//---------------------------------------------------------------------------
		/// <summary>World to camera space (OpenGL style: the camera looks down -z).</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get {
				Vector3 r, u, f, p;
				axes(out r, out u, out f, out p);
				Matrix4x4 m = Matrix4x4.identity;
				m.m00 = r.x; m.m01 = r.y; m.m02 = r.z; m.m03 = -Vector3.Dot(r, p);
				m.m10 = u.x; m.m11 = u.y; m.m12 = u.z; m.m13 = -Vector3.Dot(u, p);
				m.m20 = -f.x; m.m21 = -f.y; m.m22 = -f.z; m.m23 = Vector3.Dot(f, p);
				return m;
			}
		}
		public Matrix4x4 cameraToWorldMatrix
		{
			get {
				Vector3 r, u, f, p;
				axes(out r, out u, out f, out p);
				Matrix4x4 m = Matrix4x4.identity;
				m.m00 = r.x; m.m10 = r.y; m.m20 = r.z;
				m.m01 = u.x; m.m11 = u.y; m.m21 = u.z;
				m.m02 = -f.x; m.m12 = -f.y; m.m22 = -f.z;
				m.m03 = p.x; m.m13 = p.y; m.m23 = p.z;
				return m;
			}
		}

		void axes(out Vector3 right, out Vector3 up, out Vector3 forward, out Vector3 position)
		{
			Quaternion q = transform.rotation;
			right = q * Vector3.right; up = q * Vector3.up; forward = q * Vector3.forward;
			position = transform.position;
		}

		/// <summary>Half the view's height and width at distance 1 (perspective) or in units (orthographic).</summary>
		void halfExtents(out float halfW, out float halfH)
		{
			halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
			halfW = halfH * aspect;
		}

		//---------------------------------------------------------------------------
		// projections
		//---------------------------------------------------------------------------
		/// <summary>Pixels from the bottom left; z is the distance in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 c = worldToCameraMatrix.MultiplyPoint(position);
			float depth = -c.z, halfW, halfH;
			halfExtents(out halfW, out halfH);
			float div = orthographic ? 1f : depth;
			if (div == 0f) { div = 1e-6f; }
			float nx = c.x / div / halfW, ny = c.y / div / halfH;
			return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, depth);
		}

		/// <summary>The ray from the near plane through a pixel.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			float halfW, halfH;
			halfExtents(out halfW, out halfH);
			float nx = pixelWidth > 0 ? position.x / pixelWidth * 2f - 1f : 0f;
			float ny = pixelHeight > 0 ? position.y / pixelHeight * 2f - 1f : 0f;
			Vector3 r, u, f, p;
			axes(out r, out u, out f, out p);
			if (orthographic) {
				return new Ray(p + r * (nx * halfW) + u * (ny * halfH) + f * nearClipPlane, f);
			}
			Vector3 dir = (r * (nx * halfW) + u * (ny * halfH) + f).normalized;
			return new Ray(p + dir * (nearClipPlane / Vector3.Dot(dir, f)), dir);
		}
	}
}
