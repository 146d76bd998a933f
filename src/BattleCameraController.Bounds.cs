using UnityEngine;

public partial class BattleCameraController
{
	/// <summary>
	/// The box around the first count points, in camera space (x right, y up, z depth in front):
	/// pMin and pMax hold the smallest and largest x, y and z. The sides are pushed out by margin
	/// (x top, y right, z bottom, w left, as the callers build it), so the points keep that room
	/// from the frame's edges.
	/// </summary>
	private void createBoundsPlane( out Vector3 pMin, out Vector3 pMax, Vector3[] points, int count, Vector4 margin )
	{
		pMin = Vector3.zero;
		pMax = Vector3.zero;
		if( points == null || count <= 0 ){
			return;
		}

		count = Mathf.Min( count, points.Length );
		for (int ii = 0; ii < count; ii++)
		{
			Vector3 p = wldToCameraPos( points[ ii ] );
			if( ii == 0 ){
				pMin = p;
				pMax = p;
				continue;
			}
			pMin = Vector3.Min( pMin, p );
			pMax = Vector3.Max( pMax, p );
		}

		pMax.y += margin.x;
		pMax.x += margin.y;
		pMin.y -= margin.z;
		pMin.x -= margin.w;
	}
}
