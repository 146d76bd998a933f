/*
 * Starts columns dropping across a w-by-d grid as a progress value t rises, where t = 1 covers
 * every column. AbstractDrop records which columns have dropped and calls the StartDrop delegate
 * once for each one. Vortex walks the grid in a spiral from the corner (0,0), dropping just enough
 * columns for the dropped count to keep up with sum*t. Vortex also eases a camera target toward
 * its current cell and hands it out through getCameraTargets. init must run before calc; a size
 * that is not positive leaves the grid null, and nothing drops.
 */
using UnityEngine;

public static class PressureDrops {
	public abstract class AbstractDrop : BattleCameraController.ITargets
	{
		private StartDrop		_startDrop;
		private bool[,]			_isDrop;
		private int				_height;
		private int				_sum;
		private int				_count;
		
		public abstract void calc(float t);
		public abstract int getCameraTargets(ref Vector3[] targets, int startIndex);
		
		protected AbstractDrop() {
		}

		protected int sum {
			get { return _sum; }
		}
		protected int count {
			get { return _count; }
		}

		public virtual void init(int w, int h, int d, StartDrop sd) {
			if (w <= 0 || h <= 0 || d <= 0) {
				return;
			}

			_startDrop = sd;
			_isDrop = new bool[w, d];
			_height = h;
			// Total number of columns. For example, a 5-by-4 grid gives 20, and t = 0.5 aims for
			// 10 dropped.
			_sum = w * d;
			reset();
		}

		public virtual void reset() {
			if (_isDrop != null) {
				for (int i = 0; i < _isDrop.GetLength(0); i++) {
					for (int j = 0; j < _isDrop.GetLength(1); j++) {
						_isDrop[i, j] = false;
					}
				}
			}
			_count = 0;
		}

		protected void startDrop(IntVector3 idx) {
			if (_startDrop == null) {
				return;
			}
			// Columns outside the grid or already dropped are skipped without counting, so count
			// matches the columns actually passed to the delegate.
			if (!isInStage(idx) || isDrop(idx)) {
				return;
			}
			// The drop always starts at the top layer, y = h - 1, whatever y the caller passed.
			idx.y = _height - 1;
			_startDrop(idx);
			_isDrop[idx.x, idx.z] = true;
			
			_count++;
		}

		protected bool isInStage(IntVector3 idx) {
			if (_isDrop == null) {
				return false;
			}
			return (0 <= idx.x && idx.x < _isDrop.GetLength(0) && 0 <= idx.z && idx.z < _isDrop.GetLength(1));
		}
		
		protected bool isDrop(IntVector3 idx) {
			if (!isInStage(idx)) {
				return false;
			}
			return _isDrop[idx.x, idx.z];
		}
	}

	public class Vortex : AbstractDrop {
		private const float CAMERA_TARGET_LERP_BY_SEC = 1.1f;
		private static readonly IntVector3[] DIR_TBL = new IntVector3[] { IntVector3.AXIS_Z, IntVector3.AXIS_X, -IntVector3.AXIS_Z, -IntVector3.AXIS_X,}; 

		private Vector3		_cameraTarget = Vector3.zero;
		private IntVector3	_idx = IntVector3.ZERO;
		private int			_dirIdx = 0;

		public Vortex() {
		}

		public override void reset() {
			base.reset();
			_idx = IntVector3.ZERO;
			_dirIdx = 0;
		}

		public override void calc(float t) {
			if (sum <= 0) {
				return;
			}
			// Only the shortfall is dropped on each call. With sum 20, count 3 and t 0.25, (int)5
			// - 3 gives 2 new drops; a t that has not risen gives zero or less, and nothing drops.
			int dropCount = (int)(sum * t) - count;
			if (dropCount > 0) {
				for (int i = 0; i < dropCount; i++) {
					startDrop(_idx);
					
					// Tries each of the four directions at most once. It turns to the next table
					// entry when the step would leave the grid or land on a dropped column, so the
					// walk follows the outer edge and then spirals inward.
					for (int r = 0; r < DIR_TBL.Length; r++) {
						IntVector3 next = _idx + DIR_TBL[_dirIdx];
						if (isInStage(next) && !isDrop(next)) {
							break;
						}
						_dirIdx = (_dirIdx + 1) % DIR_TBL.Length;
					}
					_idx += DIR_TBL[_dirIdx];
				}
			}
			
			Vector3 cameraTarget = MapUtility.indexToPos(_idx);
			cameraTarget.y = 0f;
			// The lerp factor is deltaTime times 1.1, so a 1/60 s frame moves the target about
			// 1.8% of the remaining way, and the camera drifts instead of jumping.
			_cameraTarget = Vector3.Lerp(_cameraTarget, cameraTarget, TimeAdapter.getInstance().deltaTime * CAMERA_TARGET_LERP_BY_SEC);
		}

		public override int getCameraTargets(ref Vector3[] targets, int startIndex) {
			// There is no camera target while the walk is still at the starting corner.
			if (_idx.x <= 0 && _idx.z <= 0) {
				return 0;
			}
			if (startIndex < 0 || targets.Length <= startIndex + 1) {
				return 0;
			}

			// Returns how many targets were written, which is 0 or 1.
			targets[startIndex] = _cameraTarget;
			return 1;
		}
	}
	
	/// <summary>
	/// Receives the top-layer cell of each column as that column starts dropping.
	/// </summary>
	public delegate void StartDrop(IntVector3 idx);
}
