/*
 * Overlap tests that compare squared distances with squared radii, so no square roots are needed:
 * a point against a capsule (a segment with a radius), a point against a sphere, and a point
 * against a view frustum whose apex is at the origin, with z along its axis.
 */
using UnityEngine;

public static class CollisionUtility {
	public static bool isHitPointAndCapsule(Vector3 point, Vector3 lineBegin, Vector3 lineEnd, float radius) {
		// The comparison is strict, so a point exactly at the radius is not a hit.
		return radius * radius > calcPointToLineLengthSq(point, lineBegin, lineEnd);
	}
	
	public static float calcPointToLineLengthSq(Vector3 point, Vector3  lineBegin, Vector3 lineEnd) {
        var v1 = point - lineBegin;
        var v2 = lineEnd - lineBegin;
        
        float d1 = Vector3.Dot(v1, v2);
        
        // The projection falls before lineBegin, so lineBegin is the nearest point on the segment.
        if(d1 <= 0f) return v1.sqrMagnitude;
        
        float sqV2 = v2.sqrMagnitude;
        // The projection falls past lineEnd: for example, with |v2|² = 4 and d1 = 6, lineEnd is
        // the nearest point.
        if(d1 >= sqV2) return (point - lineEnd).sqrMagnitude;
        
        // By Pythagoras, |v1|² minus the squared projected length d1²/|v2|² leaves the squared
        // perpendicular distance.
        return v1.sqrMagnitude - d1 * d1 / sqV2;
    }
    
    
    
	public static bool isHitPointAndSphere(Vector3 point1, Vector3 point2, float radius) {
		return radius * radius > calcPointToPointLengthSq(point1, point2);
	}
	
	public static float calcPointToPointLengthSq(Vector3 point1, Vector3 point2) {
		return (point2 - point1).sqrMagnitude;
	}
	
	
	
	public static bool isHitFrustumAndPoint(float fov, float aspect, Vector3 point, out Vector2 diff) {
		var fovLenH = Mathf.Tan(fov * Mathf.Deg2Rad * 0.5f);
		var fovLenW = fovLenH * aspect;

		var absPX = Mathf.Abs(point.x);
		var absPY = Mathf.Abs(point.y);

		// These are the half-width and half-height of the frustum slice at the point's depth;
		// because of Abs, they depend only on |z|.
		var lw = Mathf.Abs(fovLenW * point.z);
		var lh = Mathf.Abs(fovLenH * point.z);

		// diff is how far inside each edge the point lies; a negative component means the point is
		// outside on that axis.
		diff.x = lw - absPX;
		diff.y = lh - absPY;

		return 0.0 <= diff.x && 0.0 <= diff.y;
	}
}
