// Stand-in for the engine's colliders, Rigidbody and Physics: real ray and overlap tests against the live colliders, trigger messages, no dynamics.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	/// <summary>What a ray hit.</summary>
	public struct RaycastHit
	{
		internal Vector3 _point, _normal;
		internal float _distance;
		internal Collider _collider;
		public Vector3 point { get { return _point; } }
		public Vector3 normal { get { return _normal; } }
		public float distance { get { return _distance; } }
		public Collider collider { get { return _collider; } }
	}

	/// <summary>
	/// A body that moves only by script. It makes its colliders (and those of its children) take part in trigger
	/// messages; there is no simulated motion or gravity.
	/// </summary>
	public class Rigidbody : Component
	{
		public Rigidbody() { }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public Vector3 angularVelocity { get; set; }
		public float maxAngularVelocity { get; set; } = 7f;

		/// <summary>Changes angularVelocity by a torque in local axes, for a body of mass 1 and unit inertia over one frame; the body is not turned.</summary>
		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic) { return; }
			Vector3 change = transform.rotation * torque;
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration) { change *= Time.deltaTime; }
			angularVelocity = Vector3.ClampMagnitude(angularVelocity + change, maxAngularVelocity);
		}
	}

	//---------------------------------------------------------------------------
	// colliders
	//---------------------------------------------------------------------------
	/// <summary>
	/// A shape for ray tests and triggers. A Behaviour here only so that the frame loop calls it: the first enabled
	/// collider to get FixedUpdate in a frame runs the frame's trigger pass.
	/// </summary>
	public class Collider : Behaviour
	{
		public bool isTrigger { get; set; }
		/// <summary>The Rigidbody on this GameObject or the nearest parent.</summary>
		internal Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		/// <summary>The distance along the ray to the shape's surface and the normal there; false when missed or when the origin is inside.</summary>
		internal virtual bool intersect(Ray ray, out float distance, out Vector3 normal) { distance = 0f; normal = Vector3.zero; return false; }

		void FixedUpdate() { Physics.stepTriggers(this); }

		/// <summary>The local-to-world matrix and its inverse.</summary>
		internal void matrices(out Matrix4x4 l2w, out Matrix4x4 w2l) { l2w = localToWorld; w2l = l2w.inverse; }

		/// <summary>The transform's world position, rotation and scale as one matrix.</summary>
		internal Matrix4x4 localToWorld { get { return Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale); } }

		/// <summary>A world normal from a local one (inverse transpose).</summary>
		internal static Vector3 normalToWorld(Matrix4x4 w2l, Vector3 n)
		{
			return new Vector3(w2l.m00 * n.x + w2l.m10 * n.y + w2l.m20 * n.z, w2l.m01 * n.x + w2l.m11 * n.y + w2l.m21 * n.z, w2l.m02 * n.x + w2l.m12 * n.y + w2l.m22 * n.z).normalized;
		}
	}

	/// <summary>A box of size around center, in the transform's space.</summary>
	public class BoxCollider : Collider
	{
		public BoxCollider() { }
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		/// <summary>The world centre and the three world half-axis vectors.</summary>
		internal void worldBox(out Vector3 c, out Vector3[] half)
		{
			Matrix4x4 m = localToWorld;
			c = m.MultiplyPoint(center);
			half = new[] { m.MultiplyVector(new Vector3(size.x * 0.5f, 0f, 0f)), m.MultiplyVector(new Vector3(0f, size.y * 0.5f, 0f)), m.MultiplyVector(new Vector3(0f, 0f, size.z * 0.5f)) };
		}

		internal override bool intersect(Ray ray, out float distance, out Vector3 normal)
		{
			Matrix4x4 l2w, w2l;
			matrices(out l2w, out w2l);
			Vector3 o = w2l.MultiplyPoint(ray.origin), d = w2l.MultiplyVector(ray.direction);
			Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			distance = 0f; normal = Vector3.zero;
			for (int i = 0; i < 3; ++i) {
				if (Math.Abs(d[i]) < 1e-12f) {
					if (o[i] < lo[i] || o[i] > hi[i]) { return false; }
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				float s = -1f;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; s = 1f; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
				tmax = Math.Min(tmax, t2);
			}
			if (axis < 0 || tmin > tmax || tmin < 0f) { return false; }
			Vector3 n = Vector3.zero;
			n[axis] = sign;
			distance = tmin;
			normal = normalToWorld(w2l, n);
			return true;
		}
	}

	/// <summary>A sphere of radius around center, in the transform's space (radius scaled by the largest scale axis).</summary>
	public class SphereCollider : Collider
	{
		public SphereCollider() { }
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal void worldSphere(out Vector3 c, out float r)
		{
			Vector3 s = transform.lossyScale;
			c = localToWorld.MultiplyPoint(center);
			r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
		}

		internal override bool intersect(Ray ray, out float distance, out Vector3 normal)
		{
			Vector3 c;
			float r;
			worldSphere(out c, out r);
			Vector3 oc = ray.origin - c;
			float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r;
			distance = 0f; normal = Vector3.zero;
			if (q <= 0f) { return false; }
			float disc = b * b - q;
			if (disc < 0f || b > 0f) { return false; }
			distance = -b - (float)Math.Sqrt(disc);
			normal = (ray.GetPoint(distance) - c).normalized;
			return true;
		}
	}

	//---------------------------------------------------------------------------
	// queries
	//---------------------------------------------------------------------------
	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		static readonly HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();
		static int _steppedFrame = -1;
		static Collider _stepper;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		static List<Collider> live()
		{
			List<Collider> result = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>()) { if (c != null && c.isActiveAndEnabled) { result.Add(c); } }
			return result;
		}

		/// <summary>The nearest enabled collider (triggers too) on the layers of layerMask that the ray enters within maxDistance.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider c in live()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0) { continue; }
				float d;
				Vector3 n;
				if (!c.intersect(ray, out d, out n) || d > maxDistance || (found && d >= hitInfo._distance)) { continue; }
				hitInfo = new RaycastHit { _point = ray.GetPoint(d), _normal = n, _distance = d, _collider = c };
				found = true;
			}
			return found;
		}

		//---------------------------------------------------------------------------
		// triggers
		//---------------------------------------------------------------------------
		/// <summary>
		/// Once a frame: pairs of enabled colliders where one is a trigger and one has a Rigidbody (not the same one) get
		/// OnTriggerEnter when they start to overlap, OnTriggerStay while they do and OnTriggerExit when they stop or one
		/// is disabled or destroyed; both GameObjects' MonoBehaviours are told, each with the other collider.
		/// </summary>
		internal static void stepTriggers(Collider caller)
		{
			// a destroyed stepper means a new frame too (after EngineRuntime.reset the frame count starts over)
			if (_steppedFrame == Time.frameCount && _stepper != null) { return; }
			_steppedFrame = Time.frameCount;
			_stepper = caller;
			List<Collider> colliders = live();
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < colliders.Count; ++i) {
				for (int j = i + 1; j < colliders.Count; ++j) {
					Collider a = colliders[i], b = colliders[j];
					if (!a.isTrigger && !b.isTrigger) { continue; }
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if ((ra == null && rb == null) || (ra != null && ra == rb)) { continue; }
					if (!overlap(a, b)) { continue; }
					(Collider, Collider) pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
					now.Add(pair);
					string message = _touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter";
					send(pair.Item1, message, pair.Item2);
					send(pair.Item2, message, pair.Item1);
				}
			}
			foreach ((Collider, Collider) pair in new List<(Collider, Collider)>(_touching)) {
				if (now.Contains(pair)) { continue; }
				send(pair.Item1, "OnTriggerExit", pair.Item2);
				send(pair.Item2, "OnTriggerExit", pair.Item1);
			}
			_touching.Clear();
			_touching.UnionWith(now);
		}

		static void send(Collider to, string message, Collider other)
		{
			if (to == null) { return; }
			foreach (MonoBehaviour m in to.GetComponents<MonoBehaviour>()) { if (m != null) { Messages.sendByName(m, message, other); } }
		}

		static bool overlap(Collider a, Collider b)
		{
			SphereCollider sa = a as SphereCollider, sb = b as SphereCollider;
			BoxCollider ba = a as BoxCollider, bb = b as BoxCollider;
			Vector3 ca, cb;
			float ra, rb;
			Vector3[] ha, hb;
			if (sa != null && sb != null) {
				sa.worldSphere(out ca, out ra); sb.worldSphere(out cb, out rb);
				return (ca - cb).sqrMagnitude <= (ra + rb) * (ra + rb);
			}
			if (ba != null && bb != null) {
				ba.worldBox(out ca, out ha); bb.worldBox(out cb, out hb);
				return boxesOverlap(ca, ha, cb, hb);
			}
			if (sa != null && bb != null) { return sphereBox(sa, bb); }
			if (sb != null && ba != null) { return sphereBox(sb, ba); }
			return false;
		}

		/// <summary>The closest point of the box to the sphere's centre, found in the box's space.</summary>
		static bool sphereBox(SphereCollider s, BoxCollider box)
		{
			Vector3 c;
			float r;
			s.worldSphere(out c, out r);
			Matrix4x4 l2w, w2l;
			box.matrices(out l2w, out w2l);
			Vector3 local = w2l.MultiplyPoint(c), lo = box.center - box.size * 0.5f, hi = box.center + box.size * 0.5f;
			Vector3 closest = l2w.MultiplyPoint(Vector3.Max(lo, Vector3.Min(hi, local)));
			return (closest - c).sqrMagnitude <= r * r;
		}

		/// <summary>Separating-axis test of two oriented boxes given by centre and half-axis vectors.</summary>
		static bool boxesOverlap(Vector3 ca, Vector3[] ha, Vector3 cb, Vector3[] hb)
		{
			List<Vector3> axes = new List<Vector3>(ha);
			axes.AddRange(hb);
			foreach (Vector3 u in ha) { foreach (Vector3 v in hb) { axes.Add(Vector3.Cross(u, v)); } }
			Vector3 t = cb - ca;
			foreach (Vector3 axis in axes) {
				if (axis.sqrMagnitude < 1e-12f) { continue; }
				float r = 0f;
				foreach (Vector3 u in ha) { r += Math.Abs(Vector3.Dot(u, axis)); }
				foreach (Vector3 v in hb) { r += Math.Abs(Vector3.Dot(v, axis)); }
				if (Math.Abs(Vector3.Dot(t, axis)) > r) { return false; }
			}
			return true;
		}
	}
}
