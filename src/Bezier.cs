/*
 * Evaluates a cubic Bezier curve: setPoints turns four control points into polynomial
 * coefficients, which getPoint evaluates at t.
 */
using UnityEngine;

public class Bezier {
	private Vector4 _a = Vector4.zero;
	private Vector4 _b = Vector4.zero;
	private Vector4 _c = Vector4.zero;
	private Vector4 _d = Vector4.zero;

	public Bezier() {
	}

	public Bezier(Vector4 v1, Vector4 v2, Vector4 v3, Vector4 v4) {
		setPoints(v1, v2, v3, v4);
	}

	public Vector4 getPoint(float t) {
		var t2 = t * t;
		var t3 = t2 * t;
		return _a * t3 + _b * t2 + _c * t + _d;
	}

	public void setPoints(Vector4 v1, Vector4 v2, Vector4 v3, Vector4 v4) {
		_d = v1;
		_c = 3f * (v2 - _d);
		_b = 3f * (v3 - v2) - _c;
		// _a is chosen so that all four coefficients sum to v4, so getPoint(1) returns v4 and
		// getPoint(0) returns v1.
		_a = v4 - _b - _c - _d;
	}
}
