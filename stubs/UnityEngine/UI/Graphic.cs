// Stand-in for the engine's UI graphics: Graphic, Image, RawImage, the canvas components and the mesh types they fill. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine {
	/// <summary>Root of a UI tree.</summary>
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour {
		/// <summary>The canvas closest to the root among this one and its parents.</summary>
		public Canvas rootCanvas {
			get {
				Canvas root = this;
				for (Transform t = transform.parent; t != null; t = t.parent) {
					Canvas c = t.GetComponent<Canvas>();
					if (c != null) {
						root = c;
					}
				}
				return root;
			}
		}

		/// <summary>A screen-space canvas covers the whole screen.</summary>
		public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
	}

	public sealed class CanvasGroup : Behaviour {
		public float alpha { get; set; } = 1f;
	}

	/// <summary>Holds the colour a graphic is drawn with.</summary>
	public sealed class CanvasRenderer : Component {
		private Color _color = Color.white;

		public Color GetColor() { return _color; }
		public void SetColor(Color color) { _color = color; }
	}

	public struct UIVertex {
		public Vector3 position;
		public Vector3 normal;
		public Vector4 tangent;
		public Color32 color;
		public Vector2 uv0;
		public Vector2 uv1;
	}
}

namespace UnityEngine.UI {
	/// <summary>Vertices and triangles that a graphic builds for its mesh.</summary>
	public class VertexHelper {
		private readonly List<UIVertex> _verts = new List<UIVertex>();
		private readonly List<int> _indices = new List<int>();

		public int currentVertCount { get { return _verts.Count; } }

		public void Clear() {
			_verts.Clear();
			_indices.Clear();
		}

		public void AddVert(UIVertex v) { _verts.Add(v); }

		public void AddTriangle(int idx0, int idx1, int idx2) {
			_indices.Add(idx0);
			_indices.Add(idx1);
			_indices.Add(idx2);
		}
	}

	//--------------------------------------------------------------
	/// <summary>Base of the drawable UI components: colour, material and the mesh they would draw.</summary>
	[RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour {
		private static Material s_DefaultUI;

		[SerializeField] protected Material m_Material;
		[SerializeField] private Color m_Color = Color.white;

		public virtual Color color {
			get { return m_Color; }
			set {
				if (m_Color == value) {
					return;
				}
				m_Color = value;
				SetVerticesDirty();
			}
		}

		/// <summary>The material set on the graphic, or the shared default UI material.</summary>
		public virtual Material material {
			get {
				if (m_Material != null) {
					return m_Material;
				}
				if (s_DefaultUI == null) {
					s_DefaultUI = new Material();
				}
				return s_DefaultUI;
			}
			set { m_Material = value; }
		}

		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }

		/// <summary>Nothing is drawn, so there is no mesh to rebuild.</summary>
		public virtual void SetVerticesDirty() {}

		/// <summary>A quad over the rect in the graphic's colour.</summary>
		protected virtual void OnPopulateMesh(VertexHelper vh) {
			Rect r = rectTransform.rect;
			var v = new UIVertex { color = color };
			vh.Clear();
			v.position = new Vector3(r.xMin, r.yMin, 0f); v.uv0 = new Vector2(0f, 0f); vh.AddVert(v);
			v.position = new Vector3(r.xMin, r.yMax, 0f); v.uv0 = new Vector2(0f, 1f); vh.AddVert(v);
			v.position = new Vector3(r.xMax, r.yMax, 0f); v.uv0 = new Vector2(1f, 1f); vh.AddVert(v);
			v.position = new Vector3(r.xMax, r.yMin, 0f); v.uv0 = new Vector2(1f, 0f); vh.AddVert(v);
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}
	}

	public abstract class MaskableGraphic : Graphic {
		/// <summary>The material used for drawing; no mask applies a stencil here.</summary>
		public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
	}

	//--------------------------------------------------------------
	public class Image : MaskableGraphic {
		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private float m_FillAmount = 1f;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

		/// <summary>
		/// Sizes the rect to the sprite's pixel size.
		/// </summary>
		public void SetNativeSize() {
			if(m_Sprite == null) return;
			RectTransform rt = rectTransform;
			rt.anchorMax = rt.anchorMin;
			rt.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
		}
	}

	public class RawImage : MaskableGraphic {
		[SerializeField] private Texture m_Texture;
		[SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
		public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }
	}

	//--------------------------------------------------------------
	public class Shadow : UIBehaviour {
		[SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

		public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
	}

	public class Outline : Shadow {}
}
