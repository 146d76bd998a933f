/**
 * マップの定義
 * /brief  マップの定義
 * /date   2014/07/20
 */
public static class MapDef
{
		// マップ限界.
		public static readonly IntVector3 MAX_SIZE = new IntVector3 (50, 40, 50);
		// プレイエリア最大値
		public const int AREA_MAX = 13;
		// カメラターゲット最大値
		public const int CAM_TARGET_MAX = 32;
		// １段ブロック高さ
		public const int BLOCK_HEIGHT_1 = 2;
		// ブロック最大数.
		public static readonly int MAX_BLOCK_COUNT = MAX_SIZE.x * MAX_SIZE.y * MAX_SIZE.z;
		// 不正なブロックの添字
		public static readonly IntVector3 INVALID_INDEX = new IntVector3 (-1, -1, -1);
		// 不正なブロックのサイズ
		public static readonly IntVector3 INVALID_SIZE = new IntVector3 (0, 0, 0);
		// 最小ボックスサイズ
		public static readonly UnityEngine.Vector3 MINIMUM_BOX_SIZE = new UnityEngine.Vector3 (1.0f, 0.5f, 1.0f);
		// 最小ボックスサイズ半分
		public static readonly UnityEngine.Vector3 MINIMUM_BOX_HALF = MINIMUM_BOX_SIZE * 0.5f;
		// 通常ボックスサイズ
		public static readonly UnityEngine.Vector3 NORMAL_BOX_SIZE = UnityEngine.Vector3.one;
		// 最小→通常変換係数
		public static readonly UnityEngine.Vector3 MINIMUM_BOX_SIZE_RATE = new UnityEngine.Vector3 (NORMAL_BOX_SIZE.x / MINIMUM_BOX_SIZE.x, NORMAL_BOX_SIZE.y / MINIMUM_BOX_SIZE.y, NORMAL_BOX_SIZE.z / MINIMUM_BOX_SIZE.z);
		// 最小ブロックは「幅、奥行き、高さ」のブロックから構成される.
		public static readonly IntVector3 MINIMUM_BOX_INT_SIZE = new IntVector3 (1, 1, 1);
		// 通常ブロックが使用するマップ上でのサイズ
		public static readonly IntVector3 NORMAL_BOX_INT_SIZE = new IntVector3 (1, BLOCK_HEIGHT_1, 1);
		// 通常ブロックの上位とのオフセット
		public static readonly IntVector3 UPPER_BLOCK_INDEX_OFFSET_1 = IntVector3.AXIS_Y * BLOCK_HEIGHT_1;
	
		// 方向
		public enum DIR
		{
				/// <summary>
				/// The values run clockwise seen from above, so +1 turns right and +2 reverses.
				/// They index DIRS, VECTORS and ANGLES, and the modulo-4 helpers below rely on this
				/// order. MAX is returned by getDir as the invalid result.
				/// </summary>
				AXIS_Z_PLUS  = 0,
				AXIS_X_PLUS  = 1,
				AXIS_Z_MINUS = 2,
				AXIS_X_MINUS = 3,
				MAX          = 4,
		};
	
		/**
	 * オブジェクトの種類
		 */
		public enum OBJ_TYPE
		{
				BLOCK,
				PLAYER,
				ENEMY,
				BOMB,
				FIRE,
				ITEM,
			
				/// <summary>
				/// Each value before MAX is used as a bit index in the Bit32 masks that isExistsObj
				/// tests.
				/// </summary>
				MAX,
		};
	
		// BIT列
		public static readonly Bit32 BIT_BLOCK_ONLY = new Bit32 (new int[] {(int)OBJ_TYPE.BLOCK});
		public static readonly Bit32 BIT_PLAYER_ONLY = new Bit32 (new int[] {(int)OBJ_TYPE.PLAYER});
		public static readonly Bit32 BIT_ENEMY_ONLY = new Bit32 (new int[] {(int)OBJ_TYPE.ENEMY});
		public static readonly Bit32 BIT_BOMB_ONLY = new Bit32 (new int[] {(int)OBJ_TYPE.BOMB});
		public static readonly Bit32 BIT_FIRE_ONLY = new Bit32 (new int[] {(int)OBJ_TYPE.FIRE});
		public static readonly Bit32 BIT_ITEM_ONLY = new Bit32 (new int[] {(int)OBJ_TYPE.ITEM});
		/// <summary>
		/// Two-bit masks make isExistsObj return true when either kind of object is present.
		/// </summary>
		public static readonly Bit32 BIT_BLOCK_AND_BOMB = new Bit32 (new int[] {(int)OBJ_TYPE.BLOCK, (int)OBJ_TYPE.BOMB});
		public static readonly Bit32 BIT_BLOCK_AND_ENEMY = new Bit32 (new int[] {(int)OBJ_TYPE.BLOCK, (int)OBJ_TYPE.ENEMY});

		// 方向列挙子データ
		public static readonly DIR[] DIRS = new DIR[]
		{
				DIR.AXIS_Z_PLUS,  
				DIR.AXIS_X_PLUS,  
				DIR.AXIS_Z_MINUS, 
				DIR.AXIS_X_MINUS, 
		};
	
		// 単位ベクトル
		private static readonly IntVector3[] VECTORS = new IntVector3[]
		{
				IntVector3.AXIS_Z,  
				IntVector3.AXIS_X,  
				- IntVector3.AXIS_Z, 
				- IntVector3.AXIS_X, 
		};
	
		// 角度(度数法)
		public static readonly float[] ANGLES = new float[]
		{
				0.0f,  
				90.0f,  
				180.0f, 
				270.0f, 
		};

		// 方向ベクトルを取得する.
		public static IntVector3 getVector (DIR dir)
		{
				int idx = (int)dir;
				// Any index outside the four entries, such as DIR.MAX, yields ZERO instead of
				// throwing.
				if (VECTORS == null || idx < 0 || idx >= VECTORS.Length) {
						return IntVector3.ZERO;
				}
				return VECTORS [idx];
		}

		// 方向から角度(度数法)を取得する.
		public static float getAngle (DIR direction)
		{
				int idx = (int)direction;
				// Out-of-range directions, including DIR.MAX, fall back to 0 degrees.
				if (ANGLES == null || idx < 0 || idx >= ANGLES.Length) {
						return 0.0f;
				}
				return ANGLES [idx];
		}

		// 方向ベクトルから方向を取得する.
		public static DIR getDir (IntVector3 vec)
		{
				// Only x and z are read. For example, (0,0,1) gives 2-0-1-1=0 (Z+), (1,0,0) gives
				// 1 (X+), (0,0,-1) gives 2-0-1+1=2 (Z-) and (-1,0,0) gives 3 (X-). A diagonal such
				// as (1,0,1) gives -1 and returns MAX.
				int idx = (2 - vec.x - vec.z * vec.z - vec.z);
				if (idx < 0 || idx >= DIRS.Length) {
						return DIR.MAX;
				}
				return DIRS [idx];
		}
	
		// 方向を右に回転する.
		public static DIR rotateRight (DIR dir, int rotCnt = 1)
		{
				// The modulo wraps past the last direction. For example, X- (3) turned once gives
				// 4%4=0 (Z+), and four turns return to the start.
				return (DIR)(((int)dir + rotCnt) % 4);
		}
	
		// 方向を左に回転する.
		public static DIR rotateLeft (DIR dir, int rotCnt = 1)
		{
				// Adding 4 before subtracting keeps the sum non-negative for rotCnt up to 4. For
				// example, Z+ (0) gives (0+4-1)%4=3 (X-).
				return (DIR)(((int)dir + 4 - rotCnt) % 4);
		}
	
		// 反対方向を求める.
		public static DIR getInv (DIR dir)
		{
				// Two quarter turns pair Z+ (0) with Z- (2) and X+ (1) with X- (3).
				return (DIR)(((int)dir + 2) % 4);
		}
	
		// 方向が平行か
		// 平行
		//   true, Z +, Z -
		//   true, X +, X -
		// 直交
		//   false,  Z +, X -
		//   false,  Z -, X +
		public static bool isHorizontal (DIR lhs, DIR rhs)
		{
				// Z directions are even (0, 2) and X directions are odd (1, 3), so an even sum
				// means both lie on the same axis. This includes two equal directions, for example
				// Z+ and Z+ give 0.
				return ((int)lhs + (int)rhs) % 2 == 0;
		}
	
		// 方向が直交しているか.
		// 平行
		//   false, Z +, Z -
		//   false, X +, X -
		// 直交
		//   true,  Z +, X -
		//   true,  Z -, X +
		public static bool isVertical (DIR lhs, DIR rhs)
		{
				return !isHorizontal (lhs, rhs);
		}

		// 相対的な位置関係の方向を取得.
		public static DIR convRelative (DIR forward, DIR src)
		{
				// With Z+ as forward the frames coincide, so src is returned as is. A forward of
				// MAX or above is also treated as no rotation.
				if ((int)forward >= 4 || forward == DIR.AXIS_Z_PLUS) {
						return src;
				}
				int Mod = (int)DIR.MAX;
				int Off = Mod - (int)forward;
				// This computes (src - forward) mod 4 without going negative. With forward X+ (1),
				// Off is 3: src X+ gives (1+3)%4=0 (Z+), so forward maps to Z+, and src Z+ gives 3
				// (X-).
				int res = ((int)src + Off) % Mod;
				return (DIR)res;
		}

		/**
	 * あるオブジェクトが存在しているか.
	 * /param  element   対象要素
	 * /param  objTypes  探すオブジェクト
	 * /return あるオブジェクトが存在しているか
		 */
		public static bool isExistsObj (Map.MapElement element, Bit32 objTypes)
		{
				// A null element contains nothing, so the answer is false for any mask.
				if (element == null) {
						return false;
				}
		
				// Each requested type bit is checked against the element, and the first match
				// returns true. Bits for types not listed here are ignored.
				if (objTypes.isUp ((int)MapDef.OBJ_TYPE.BLOCK) && element.isExistBlock) {
						return true;
				}
				if (objTypes.isUp ((int)MapDef.OBJ_TYPE.BOMB) && element.isExistBomb ()) {
						return true;
				}
				if (objTypes.isUp ((int)MapDef.OBJ_TYPE.ENEMY) && element.isExistEnemies) {
						return true;
				}
				if (objTypes.isUp ((int)MapDef.OBJ_TYPE.FIRE) && element.isExplosion) {
						return true;
				}
				if (objTypes.isUp ((int)MapDef.OBJ_TYPE.ITEM) && element.isExistItem) {
						return true;
				}
				if (objTypes.isUp ((int)MapDef.OBJ_TYPE.PLAYER) && element.isExistPlayer) {
						return true;
				}
				return false;
		}
}
