// Stand-in for the engine's UI layout: layout groups that place their children, LayoutElement, ScrollRect and RectTransformUtility.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine {
	public static class RectTransformUtility {
		/// <summary>Screen position of a world point seen by cam; without a camera the point's x and y.</summary>
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) {
			if (cam == null) {
				return new Vector2(worldPoint.x, worldPoint.y);
			}
			Vector3 p = cam.WorldToScreenPoint(worldPoint);
			return new Vector2(p.x, p.y);
		}
	}
}

namespace UnityEngine.UI {
	public class LayoutElement : UIBehaviour {
		[SerializeField] private bool m_IgnoreLayout;

		public bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
	}

	//--------------------------------------------------------------
	/// <summary>Places its active children (those not ignoring layout) from the top-left corner.</summary>
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour {
		private readonly List<RectTransform> _rectChildren = new List<RectTransform>();

		protected List<RectTransform> rectChildren { get { return _rectChildren; } }

		/// <summary>Collects the children that take part in the layout.</summary>
		public virtual void CalculateLayoutInputHorizontal() {
			_rectChildren.Clear();
			foreach (Transform child in transform) {
				RectTransform rt = child as RectTransform;
				if (rt == null || !rt.gameObject.activeInHierarchy) {
					continue;
				}
				LayoutElement le = rt.GetComponent<LayoutElement>();
				if (le != null && le.isActiveAndEnabled && le.ignoreLayout) {
					continue;
				}
				_rectChildren.Add(rt);
			}
		}

		public virtual void CalculateLayoutInputVertical() {}

		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();

		/// <summary>Anchors the child at the top-left and puts it at pos with size along the axis (0 = x, 1 = y).</summary>
		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) {
			rect.anchorMin = new Vector2(0f, 1f);
			rect.anchorMax = new Vector2(0f, 1f);
			Vector2 sizeDelta = rect.sizeDelta;
			Vector2 anchored = rect.anchoredPosition;
			if (axis == 0) {
				sizeDelta.x = size;
				anchored.x = pos + size * rect.pivot.x;
			} else {
				sizeDelta.y = size;
				anchored.y = -pos - size * (1f - rect.pivot.y);
			}
			rect.sizeDelta = sizeDelta;
			rect.anchoredPosition = anchored;
		}
	}

	/// <summary>Stacks the children along one axis, spacing apart, each at its own size.</summary>
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup {
		[SerializeField] private float m_Spacing;

		protected void SetChildrenAlongAxis(int axis, bool isVertical) {
			CalculateLayoutInputHorizontal();
			float pos = 0f;
			foreach (RectTransform child in rectChildren) {
				float size = axis == 0 ? child.rect.width : child.rect.height;
				if (axis == (isVertical ? 1 : 0)) {
					SetChildAlongAxis(child, axis, pos, size);
					pos += size + m_Spacing;
				} else {
					SetChildAlongAxis(child, axis, 0f, size);
				}
			}
		}
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup {
		public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
		public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
	}

	/// <summary>Cells of cellSize in rows as wide as the group's rect allows.</summary>
	public class GridLayoutGroup : LayoutGroup {
		[SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);
		[SerializeField] private Vector2 m_Spacing = Vector2.zero;

		private int columns {
			get {
				float width = ((RectTransform)transform).rect.width;
				return Mathf.Max(1, Mathf.FloorToInt((width + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
			}
		}

		public override void SetLayoutHorizontal() {
			CalculateLayoutInputHorizontal();
			for (int i = 0; i < rectChildren.Count; i++) {
				SetChildAlongAxis(rectChildren[i], 0, (i % columns) * (m_CellSize.x + m_Spacing.x), m_CellSize.x);
			}
		}

		public override void SetLayoutVertical() {
			CalculateLayoutInputHorizontal();
			for (int i = 0; i < rectChildren.Count; i++) {
				SetChildAlongAxis(rectChildren[i], 1, (i / columns) * (m_CellSize.y + m_Spacing.y), m_CellSize.y);
			}
		}
	}

	//--------------------------------------------------------------
	/// <summary>Scrolls its content inside the viewport (or its own rect).</summary>
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour {
		[SerializeField] private RectTransform m_Content;
		[SerializeField] private RectTransform m_Viewport;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }

		private RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

		/// <summary>Bottom edge of the content, in the view's space (unit scale, no rotation).</summary>
		private float contentMinY { get { return m_Content.position.y - viewRect.position.y + m_Content.rect.yMin; } }

		/// <summary>0 with the content's bottom at the view's bottom, 1 with its top at the view's top.</summary>
		public float verticalNormalizedPosition {
			get {
				float contentHeight = m_Content.rect.height, viewHeight = viewRect.rect.height;
				float viewMin = viewRect.rect.yMin;
				if (contentHeight <= viewHeight || Mathf.Approximately(contentHeight, viewHeight)) {
					return viewMin > contentMinY ? 1f : 0f;
				}
				return (viewMin - contentMinY) / (contentHeight - viewHeight);
			}
			set {
				float hidden = m_Content.rect.height - viewRect.rect.height;
				float targetMin = viewRect.rect.yMin - value * hidden;
				Vector3 local = m_Content.localPosition;
				float newY = local.y + targetMin - contentMinY;
				if (Mathf.Abs(local.y - newY) > 0.01f) {
					local.y = newY;
					m_Content.localPosition = local;
				}
			}
		}
	}
}
