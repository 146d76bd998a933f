// Stand-in for the engine's Transform and RectTransform: hierarchy and local/world placement (world = parent * local TRS).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	//--------------------------------------------------
	// Transform
	//--------------------------------------------------
	/// <summary>Position, rotation, scale and the parent/children of a GameObject.</summary>
	public class Transform : Component, IEnumerable {
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _localPosition = Vector3.zero;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;

		internal Transform() {
		}

		//--------------------------------------------------
		// hierarchy
		//--------------------------------------------------
		public Transform parent {
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public int childCount { get { return _children.Count; } }

		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
		/// throws a UnityException.
		/// </summary>
		public Transform GetChild(int index) { return _children[index]; }

		public void SetParent(Transform p) { SetParent(p, true); }

		/// <summary>Moves under <paramref name="p"/> (null: a root of its scene); keeps the world placement when asked.</summary>
		public void SetParent(Transform p, bool worldPositionStays) {
			if(ReferenceEquals(p, _parent)) return;
			for(Transform t = p; t != null; t = t._parent) {
				if(ReferenceEquals(t, this)) {
					Debug.LogError("Cannot make '" + name + "' a child of itself or of its own child.");
					return;
				}
			}
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			GameObject go = _gameObject;
			bool was = go.isLive;
			attachTo(p);
			if(worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				_localScale = new Vector3(div(scale.x, ps.x), div(scale.y, ps.y), div(scale.z, ps.z));
			}
			bool now = go.isLive;
			if(was != now) EngineRuntime.propagate(go, now);
		}

		private static float div(float a, float b) { return b == 0f ? a : a / b; }

		/// <summary>Relinks the hierarchy without placement or messages.</summary>
		internal void attachTo(Transform p) {
			if(_parent != null) {
				_gameObject._scene = _parent._gameObject.rootObject._scene;
				_parent._children.Remove(this);
			}
			_parent = p;
			if(p != null) p._children.Add(this);
		}

		/// <summary>Copies the local placement to another transform (clones).</summary>
		internal virtual void copyTo(Transform dst) {
			dst._localPosition = _localPosition;
			dst._localRotation = _localRotation;
			dst._localScale = _localScale;
		}

		public void SetAsLastSibling() {
			if(_parent == null) return;
			_parent._children.Remove(this);
			_parent._children.Add(this);
		}

		/// <summary>Finds a child by name, or by a path of names separated by '/'.</summary>
		public Transform Find(string n) {
			Transform cur = this;
			foreach(string part in n.Split('/')) {
				Transform next = null;
				foreach(Transform c in cur._children) {
					if(c.name == part) { next = c; break; }
				}
				if(next == null) return null;
				cur = next;
			}
			return cur;
		}

		public IEnumerator GetEnumerator() {
			// Walks a copy of the children taken at the call, so reparenting inside a foreach
			// never disturbs the loop; Unity's enumerator reads GetChild by index as it goes.
			return _children.ToArray().GetEnumerator();
		}

		//--------------------------------------------------
		// local placement
		//--------------------------------------------------
		internal virtual Vector3 getLocalPosition() { return _localPosition; }
		internal virtual void setLocalPosition(Vector3 v) { _localPosition = v; }

		public Vector3 localPosition {
			get { return getLocalPosition(); }
			set { setLocalPosition(value); }
		}

		public Quaternion localRotation {
			get { return _localRotation; }
			set { _localRotation = value; }
		}

		public Vector3 localScale {
			get { return _localScale; }
			set { _localScale = value; }
		}

		public Vector3 localEulerAngles {
			get { return _localRotation.eulerAngles; }
			set { _localRotation = Quaternion.Euler(value); }
		}

		//--------------------------------------------------
		// world placement
		//--------------------------------------------------
		internal Matrix4x4 localToWorld {
			get {
				Matrix4x4 m = Matrix4x4.TRS(getLocalPosition(), _localRotation, _localScale);
				return _parent != null ? _parent.localToWorld * m : m;
			}
		}

		public Vector3 position {
			get { return _parent != null ? _parent.localToWorld.MultiplyPoint3x4(getLocalPosition()) : getLocalPosition(); }
			set { setLocalPosition(_parent != null ? _parent.localToWorld.inverse.MultiplyPoint3x4(value) : value); }
		}

		public Quaternion rotation {
			get { return _parent != null ? _parent.rotation * _localRotation : _localRotation; }
			set { _localRotation = _parent != null ? Quaternion.Inverse(_parent.rotation) * value : value; }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale {
			get { return _parent != null ? Vector3.Scale(_parent.lossyScale, _localScale) : _localScale; }
		}

		/// <summary>
		/// right and up have getters only here, while Unity also lets both be set, turning the
		/// transform so that axis points along the given vector.
		/// </summary>
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 forward {
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 TransformVector(Vector3 vector) { return localToWorld.MultiplyVector(vector); }

		/// <summary>Rotates by euler angles about the local axes.</summary>
		public void Rotate(Vector3 eulers) { _localRotation = _localRotation * Quaternion.Euler(eulers); }

		/// <summary>Rotates about a world axis through a world point.</summary>
		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			Vector3 dir = worldPosition - position;
			if(dir.sqrMagnitude < 1e-12f) return;
			rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}

	//--------------------------------------------------
	// RectTransform
	//--------------------------------------------------
	/// <summary>A Transform with a rectangle placed by anchors in its parent's rectangle.</summary>
	public sealed class RectTransform : Transform {
		internal Vector2 _anchoredPosition = Vector2.zero;

		internal RectTransform() {
		}

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		public Vector2 anchoredPosition {
			get { return _anchoredPosition; }
			set { _anchoredPosition = value; }
		}

		private Rect parentRect {
			get {
				var p = _parent as RectTransform;
				return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
			}
		}

		/// <summary>The rectangle in local space: parent size times the anchor span plus sizeDelta, placed by the pivot.</summary>
		public Rect rect {
			get {
				Rect pr = parentRect;
				float w = pr.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
				float h = pr.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
				return new Rect(-pivot.x * w, -pivot.y * h, w, h);
			}
		}

		/// <summary>Where anchoredPosition 0 lies in the parent's space.</summary>
		private Vector2 anchorReference {
			get {
				Rect pr = parentRect;
				float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
				float ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
				return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
			}
		}

		internal override Vector3 getLocalPosition() {
			Vector2 r = anchorReference;
			return new Vector3(r.x + _anchoredPosition.x, r.y + _anchoredPosition.y, _localPosition.z);
		}

		internal override void setLocalPosition(Vector3 v) {
			Vector2 r = anchorReference;
			_anchoredPosition = new Vector2(v.x - r.x, v.y - r.y);
			_localPosition = v;
		}

		internal override void copyTo(Transform dst) {
			base.copyTo(dst);
			var d = dst as RectTransform;
			if(d == null) return;
			d._anchoredPosition = _anchoredPosition;
			d.anchorMin = anchorMin;
			d.anchorMax = anchorMax;
			d.pivot = pivot;
			d.sizeDelta = sizeDelta;
		}
	}
}
