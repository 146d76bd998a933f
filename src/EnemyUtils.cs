/*
 * Grid queries and map bookkeeping for enemy movement. The getRandEmptyDir overloads and
 * inCrossroards probe forward, left, right and back relative to the enemy's facing, gated by bits
 * 0 to 3 of targetDirs. They either pick one passable direction at random or report whether any
 * exists, sharing static scratch arrays so each call overwrites the previous call's results.
 * Passability is built from cell predicates: blocks, ridable floors, empty columns of the enemy's
 * height, keep-out instants, and side, drop and climb searches bounded by canFallHeight and
 * canClimbHeight. entryToMap and exitFromMap add or remove the enemy's id across its column of
 * cells.
 */
using UnityEngine;

public static class EnemyUtils {
	/// <summary>
	/// Four slots match the four probe directions, so enableCount can never index past them.
	/// </summary>
	private static IntVector3[] _tmpDirs = new IntVector3[4];
	private static IntVector3[] _tmpEnableDirs = new IntVector3[4];
	private static IntVector3[] _tmpGrounds = new IntVector3[4];

	public static bool getRandEmptyDir(Enemy enemy, Bit32 targetDirs, Bit32 existCheckTargets, out IntVector3 emptyDir, out Vector3 moveDir, out IntVector3 afterMoveIdx) {
		emptyDir = IntVector3.ZERO;
		moveDir = Vector3.zero;
		afterMoveIdx = enemy.idx;

		// The enemy must stand on a block; in mid-air no direction is offered.
		Map.MapElement under_elem = enemy.map.getMapElement(enemy.idx.x, enemy.idx.y - 1, enemy.idx.z);
		if(under_elem == null || under_elem.isExistBlock == false) {
			return false;
		}
		var under_block = under_elem.block;

		// Rounding forward through indexToPos and fixVec keeps the probe directions on grid axes;
		// the cross product with -Y gives the horizontal perpendicular used for left and right.
		var forwardDir = IntVector3.fixVec(MapUtility.indexToPos(enemy.forward));
		var rightDir = IntVector3.cross(forwardDir, -IntVector3.AXIS_Y);

		// 探査用方向
		// 0番目が妖精を起点に正面方向
		// 1番目が妖精を起点に左方向
		// 2番目が妖精を起点に右方向
		// 3番目が妖精を起点に後方方向
		_tmpDirs[0] = forwardDir;	// 正面方向(ゼロベクトルじゃなきゃ何か入ってればいい)
		_tmpDirs[1] = -rightDir;	// 左方向
		_tmpDirs[2] = rightDir;	// 右方向
		_tmpDirs[3] = -forwardDir;	// 後ろ方向

		// 進める方向を詰める
		int enableCount = 0;
		var bit = new Bit32();
		// bit walks leftward from bit 0 in step with i, so bit i of targetDirs gates _tmpDirs[i];
		// for example, bits 0 and 3 set probes only forward and back.
		bit.up(0);
		var tmpMoveEnableDir = IntVector3.ZERO;
		for(int i = 0; i < _tmpDirs.Length; i++, bit.shiftL(1)) {
			if(targetDirs.isUp(bit) == false) {
				continue;
			}

			IntVector3 vec = _tmpDirs[i];

			// 移動対象の方向にブロックの出口がない場合は進めない
			MapDef.DIR dir = MapDef.getDir(vec);
			// The floor block must either have an exit unit toward dir or link to a next block
			// that way; tmpMoveEnableDir only receives isExistsNext's output and is not read
			// afterwards.
			if(!under_block.enableExitUnit(dir) && !under_block.isExistsNext(ref tmpMoveEnableDir, dir)) {
				continue;
			}

			IntVector3 lastGround;
			// The order matters: the same-level step wins over a reachable drop, which wins over a
			// climb, so each direction yields at most one landing cell.
			if(!(isEnableGoToSide(enemy, vec, existCheckTargets, out lastGround) || isEnableGoToLower(enemy, vec, existCheckTargets, out lastGround) || isEnableGoToUpper(enemy, vec, existCheckTargets, out lastGround))) {
				continue;
			}

			//空から登る場合かつ妖精がハマる場合は対象外にする
			if(lastGround.y > enemy.idx.y) {
				// For a climb, the cell at enemy.idx.y plus height, just above the head, must hold
				// no block; for example, height 2 at y 5 checks y 7.
				var idxWk = enemy.idx;
				idxWk.y += enemy.height;
				if(isExistBlock(enemy.map, idxWk)) {
					continue;
				}
			}

			_tmpEnableDirs[enableCount] = _tmpDirs[i];
			_tmpGrounds[enableCount] = lastGround;
			
			enableCount++;
		}
				
		// 見つからなかった場合は空を返す
		if(enableCount <= 0) {
			return false;
		}

		// range(0, enableCount) is used as an index into the enableCount entries filled, so it must
		// exclude enableCount.
		int rand_idx = SingletonBase<RandomManager>.getInstance().range(0, enableCount);
		// The random pick reads the same slot in both scratch arrays, so the direction and its
		// landing cell stay paired.
		emptyDir = _tmpEnableDirs[rand_idx];
		Vector3 current_pos = (enemy.go != null) ? enemy.go.transform.position : Vector3.zero;
		IntVector3 ground = _tmpGrounds[rand_idx];
		moveDir = (MapUtility.indexToPos(ground) - current_pos).normalized;
		// For a move at the same level the y component is zeroed, leaving a horizontal heading.
		if(ground.y == enemy.idx.y) {
			moveDir.y = 0f;
		}
		afterMoveIdx = ground;

		return true;
	}

	public static bool getRandEmptyDir(Enemy enemy, int heightOffset, Bit32 targetDirs, out IntVector3 emptyDir, out Vector3 moveDir) {
		emptyDir = IntVector3.ZERO;
		moveDir = Vector3.zero;
		Vector3 current_pos = (enemy.go != null) ? enemy.go.transform.position : Vector3.zero;

		var rightDir = IntVector3.cross(enemy.forward, -IntVector3.AXIS_Y);

		// 探査用方向
		// 0番目が妖精を起点に正面方向
		// 1番目が妖精を起点に左方向
		// 2番目が妖精を起点に右方向
		// 3番目が妖精を起点に後方方向
		_tmpDirs[0] = enemy.forward;	// 正面方向(ゼロベクトルじゃなきゃ何か入ってればいい)
		_tmpDirs[1] = -rightDir;	// 左方向
		_tmpDirs[2] = rightDir;	// 右方向
		_tmpDirs[3] = -enemy.forward;	// 後ろ方向

		// Unlike the other overload, the base cell comes from the GameObject's world position (the
		// origin without one) raised by heightOffset. A direction then needs only enemy.height
		// empty cells, with no floor or exit check.
		var baseIdx = MapUtility.posToIndex(current_pos);
		baseIdx.y += heightOffset;
		
		// 進める方向を詰める
		int enableCount = 0;
		var bit = new Bit32();
		bit.up(0);
		for(int i = 0; i < _tmpDirs.Length; i++, bit.shiftL(1)) {
			if(targetDirs.isUp(bit) == false) {
				continue;
			}

			IntVector3 vec = _tmpDirs[i];
			IntVector3 targetIdx = baseIdx + vec;
			// 空いてない場合は対象外
			if(!isEmpty(enemy.map, targetIdx, enemy.height)) {
				continue;
			}

			_tmpEnableDirs[enableCount] = _tmpDirs[i];
			_tmpGrounds[enableCount] = targetIdx;
			
			enableCount++;
		}
				
		// 見つからなかった場合は空を返す
		if(enableCount <= 0) {
			return false;
		}

		int idx = SingletonBase<RandomManager>.getInstance().range(0, enableCount);
		emptyDir = _tmpEnableDirs[idx];
		moveDir = (MapUtility.indexToPos(_tmpGrounds[idx]) - current_pos).normalized;

		return true;
	}


	public static bool inCrossroards(Enemy enemy, Bit32 targetDirs) {

		var rightDir = IntVector3.cross(enemy.forward, -IntVector3.AXIS_Y);

		// 探査用方向
		// 0番目が妖精を起点に正面方向
		// 1番目が妖精を起点に左方向
		// 2番目が妖精を起点に右方向
		// 3番目が妖精を起点に後方方向
		_tmpDirs[0] = enemy.forward;	// 正面方向(ゼロベクトルじゃなきゃ何か入ってればいい)
		_tmpDirs[1] = -rightDir;	// 左方向
		_tmpDirs[2] = rightDir;	// 右方向
		_tmpDirs[3] = -enemy.forward;	// 後ろ方向

		// Each direction scans a vertical window from canFallHeight below to canClimbHeight above,
		// current level included; for example, climb 1 and fall 2 gives four levels, y-2 to y+1.
		int checkHeightNum = enemy.canClimbHeight + enemy.canFallHeight + 1;
		
		// 進める方向を詰める
		int enableCount = 0;
		var bit = new Bit32();
		bit.up(0);
		for(int i = 0; i < _tmpDirs.Length; i++, bit.shiftL(1)) {
			if(targetDirs.isUp(bit) == false) {
				continue;
			}

			IntVector3 vec = _tmpDirs[i];
			var targetIdx = enemy.idx + vec;
			targetIdx.y -= enemy.canFallHeight;

			bool isFind = false;
			for(int j = 0; j < checkHeightNum; j++, targetIdx.y++) {
				// A level counts when a ridable block lies under it and enemy.height cells from it
				// are free.
				if(!isExistRidabbleBlock(enemy.map, targetIdx.x, targetIdx.y - 1, targetIdx.z)) {
					continue;	// 床がない場合は見ない
				}

				if(!isEmpty(enemy.map, targetIdx, enemy.height)) {
					continue;
				}

				isFind = true;
				break;
			}
			
			// 隣にいける場所がない場合は対象外
			if(isFind == false) {
				continue;
			}

			// Only whether the count is above zero is used.
			enableCount++;
		}
				
		// 見つからなかった場合はfalseを返す
		return (enableCount > 0);
	}
		
	// baseIdx部分と上に１ブロックだけの大きさの空間が空いているかを返す
	private static bool isEmptySpace(Map map, IntVector3 baseIdx, bool isBlockOny) {
		// 基準位置にブロックが存在していたらダメ
		if(isBlockOny) {
			if(isExistBlock(map, baseIdx)) {
				return false;
			}
		} else {
			if(isExistSomething(map, baseIdx)) {
				return false;
			}
		}

		baseIdx.y += 1;
		if(isBlockOny) {
			// 1つ上の位置にブロックが存在していたらダメ
			if(isExistBlock(map, baseIdx)) {
				return false;
			}
		} else {
			// 1つ上の位置に何か存在していたらダメ
			if(isExistSomething(map, baseIdx)) {
				return false;
			}
		}
		return true;
	}

	// idxに何かが存在するかどうか
	private static bool isExistSomething(Map map, int x, int y, int z, bool isExistInvalid = false) {
		var elem = map.getMapElement(x, y, z);
		if(elem == null) {
			return isExistInvalid;		// 盤面外
		}

		return (elem.isExistBlock || elem.isExistEnemies || (elem.isExistItem && elem.isDispItem) || elem.isExistBomb(false));
	}
	private static bool isExistSomething(Map map, IntVector3 idx, bool isExistInvalid = false) {
		return isExistSomething(map, idx.x, idx.y, idx.z, isExistInvalid);
	}

	// idxにブロックが存在するかどうか
	private static bool isExistBlock(Map map, int x, int y, int z) {
		var elem = map.getMapElement(x, y, z);
		if(elem == null) {
			return false;		// 盤面外
		}
		return elem.isExistBlock;
	}
	private static bool isExistBlock(Map map, IntVector3 idx) {
		return isExistBlock(map, idx.x, idx.y, idx.z);
	}

	// 下にブロックが存在するかどうか
	private static bool isExistLowerGround(Map map, int x, int y, int z) {
		// 下にブロックが有るか
		for(int yy = y; yy >= 0; yy--) {		
			if(isExistBlock(map, x, yy, z)) {
				return true;
			}
		}
		return false;
	}
	private static bool isExistLowerGround(Map map, IntVector3 idx) {
		return isExistLowerGround(map, idx.x, idx.y, idx.z);
	}

	// 上がれる設置か確認する
	public static bool isExistRidabbleBlock(Map map, int x, int y, int z) {
		var elem = map.getMapElement(x, y, z);
		if(elem == null) {
			return false;		// 盤面外
		}
		if(elem.isExistBlock == false) {
			return false;
		}

		return elem.block.ridable;
	}

	public static bool isExistRidabbleBlock(Map map, int x, int y, int z, MapDef.DIR dir) {
		var elem = map.getMapElement(x, y, z);
		if(elem == null) {
			return false;		// 盤面外
		}
		if(elem.isExistBlock == false) {
			return false;
		}

		return elem.block.ridableUnit(dir);
	}

	// 目的地に下から順に親指の高さ分埋まらない程度に空いているかどうか
	public static bool isEmpty(Map map, IntVector3 idx, int height) {
		for(int i = 0; i < height; i++) {
			var elem = map.getMapElement(idx);
			if(elem == null) {
				return false;
			}
			if(elem.isExistBlock) {
				return false;
			}
			if(elem.isExistBomb(false)) {
				return false;
			}
			if(elem.isExistEnemies) {
				return false;
			}

			idx.y += 1;
		}
		return true;
	}
	
	public static bool isEmpty(Map map, IntVector3 idx, int height, Bit32 existCheckTargets) {
		// Bits 0, 2 and 3 select the block, enemy and bomb tests; content whose bit is clear is
		// ignored, but an off-map cell still fails.
		bool blockFlag = existCheckTargets.isUp(0);
		bool bombFlag = existCheckTargets.isUp(3);
		bool enemyFlag = existCheckTargets.isUp(2);
		
		for(int i = 0; i < height; i++) {
			var elem = map.getMapElement(idx);
			if(elem == null) {
				return false;
			}
			if(blockFlag && elem.isExistBlock) {
				return false;
			}
			if(bombFlag && elem.isExistBomb(false)) {
				return false;
			}
			if(enemyFlag && elem.isExistEnemies) {
				return false;
			}

			idx.y += 1;
		}
		return true;
	}

	// 目的地に移動可能な床が入るかどうか
	public static bool isExistEnableEntryRidableFloor(Map map, IntVector3 idx, MapDef.DIR dir, int relativeHeight) {
		if(map == null) {
			return false;
		}
		var elem = map.getMapElement(idx.x, idx.y - 1, idx.z);
		// The floor is the block under idx; it must be ridable from dir and accept entry from dir
		// at relativeHeight.
		return (elem != null && elem.isExistBlock && elem.block.ridableUnit(dir) && elem.block.enableEntryUnit(dir, relativeHeight));
	}

	// 目的地から出れる床かどうか
	public static bool isExistEnableExitFloor(Map map, IntVector3 idx, MapDef.DIR dir) {
		if(map == null) {
			return false;
		}
		IntVector3 jumpVec = IntVector3.ZERO;
		var elem = map.getMapElement(idx.x, idx.y - 1, idx.z);
		// Exit is allowed by an exit unit toward dir or by a link to a next block, the same test
		// getRandEmptyDir applies to the floor it leaves.
		return (elem != null && elem.isExistBlock && (elem.block.enableExitUnit(dir) || elem.block.isExistsNext(ref jumpVec, dir)));
	}

	public static bool isEnableEntry(Map map, InstantController instant, IntVector3 idx, MapDef.DIR dir) {
		if(map == null || instant == null) {
			return false;
		}
		var elem = map.getMapElement(idx);
		if(elem == null) {
			return false;
		}

		if(elem.isExistAnyInstant()) {
			Bit32 instBits = elem.instantBits;
			// Each set bit of instantBits is an instant slot; only KeepOutArea instants are
			// consulted, and any one refusing this cell and direction blocks entry.
			for(int i = 0; i < 32; ++i) {
				if(!instBits.isUp(i)) {
					continue;
				}
				var keepOut = instant.getInstant<KeepOutArea>(i);
				if(keepOut == null) {
					continue;
				}
				if(!keepOut.isAllowEntryEnemy(idx, dir)) {
					return false;
				}
			}
		}
		return true;
	}

	public static void entryToMap(Enemy enemy, IntVector3 idx, IntVector3 dir) {
		if(enemy == null || enemy.map == null) {
			return;
		}
		// Registers enemy.id with dir in each of the enemy.height cells from idx upward, skipping
		// off-map ones; exitFromMap clears the same cells only when given the same idx.
		for(int i = 0; i < enemy.height; ++i, idx.y += 1) {
			var elem = enemy.map.getMapElement(idx);
			if(elem == null) {
				continue;
			}
			elem.entryEnemy(enemy.id, dir);
		}
	}
	public static void exitFromMap(Enemy enemy, IntVector3 idx, IntVector3 dir) {
		if(enemy == null || enemy.map == null) {
			return;
		}
		for(int i = 0; i < enemy.height; ++i, idx.y += 1) {
			var elem = enemy.map.getMapElement(idx);
			if(elem == null) {
				continue;
			}
			elem.exitEnemy(enemy.id, dir);
		}
	}

	private static int calcHeight(int baseHeight, int advancedDistance, int flooredHalfDistance, bool isEven) {
		int plusHeight = SingletonBase<DefineManager>.getInstance().bombDef.flyAddHeight;
		
		if(advancedDistance < flooredHalfDistance) {
			return baseHeight + plusHeight;
		}
		
		if(isEven) {
			if(advancedDistance >= flooredHalfDistance) {
				return baseHeight - plusHeight;
			}
		} else {
			if(advancedDistance > flooredHalfDistance) {
				return baseHeight - plusHeight;
			}
		}
		return baseHeight;
	}

	private static bool isEnableGoToLower(Enemy enemy, IntVector3 vec, Bit32 existCheckTargets, out IntVector3 toIdx) {
		toIdx = IntVector3.ZERO;
		if(enemy.canFallHeight <= 0) {
			return false;
		}
		var map = enemy.map;

		// The cell above the neighbour must be on the map and free of blocks before any drop is
		// tried.
		var checkElem = map.getMapElement(enemy.idx + vec + IntVector3.AXIS_Y);
		if(checkElem == null || checkElem.isExistBlock) {
			return false;	// 頭が壁にぶつかったら終わり
		}

		var moveDir = MapDef.getDir(vec);
		var isExistBlock = isExistNextBlock(enemy, moveDir);

		var tmpIdx = enemy.idx + vec;
		var instant = enemy.instant;
		// Searches downward one level per step for the first level with a floor ridable from
		// moveDir, an empty column and keep-out entry allowed; for example, canFallHeight 2 checks
		// y-1 and y-2.
		for(int i = 0; i < enemy.canFallHeight; i++) {
			--tmpIdx.y;
			if(!map.isValidIndex(tmpIdx)) {
				return false;
			}

			bool isExistFloor = isExistRidabbleBlock(map, tmpIdx.x, tmpIdx.y - 1, tmpIdx.z, moveDir);
			if(!isExistFloor || !isEmpty(map, tmpIdx, enemy.height, existCheckTargets) || !isEnableEntry(map, instant, tmpIdx, moveDir)) {
				// When the enemy's floor links onward, a failed level does not use up the count,
				// so the search keeps descending until a level fits or the index leaves the map.
				if(isExistBlock) {
					--i;
				}
				continue;
			}
			
			toIdx = tmpIdx;
			return true;
		}
		return false;
	}

	private static bool isEnableGoToSide(Enemy enemy, IntVector3 vec, Bit32 existCheckTargets, out IntVector3 toIdx) {
		toIdx = IntVector3.ZERO;
		var moveDir = MapDef.getDir(vec);
		var tmpIdx = enemy.idx + vec;
		var map = enemy.map;
		var instant = enemy.instant;

		var isExistBlock = isExistNextBlock(enemy, moveDir);
		// With a link from the current floor, any ridable block under the neighbour will do;
		// without one, it must be ridable from moveDir.
		var isNextEmpty = isExistBlock ? isExistRidabbleBlock(map, tmpIdx.x, tmpIdx.y - 1, tmpIdx.z) : isExistRidabbleBlock(map, tmpIdx.x, tmpIdx.y - 1, tmpIdx.z, moveDir);
		if(!isNextEmpty || !isEmpty(map, tmpIdx, enemy.height, existCheckTargets) || !isEnableEntry(map, instant, tmpIdx, moveDir)) {
			return false;
		}

		toIdx = tmpIdx;
		return true;
	}

	private static bool isEnableGoToUpper(Enemy enemy, IntVector3 vec, Bit32 existCheckTargets, out IntVector3 toIdx) {
		toIdx = IntVector3.ZERO;
		if(enemy.canClimbHeight <= 0) {
			return false;
		}

		var moveDir = MapDef.getDir(vec);
		var isExistBlock = isExistNextBlock(enemy, moveDir);
		var tmpIdx = enemy.idx + vec;
		var map = enemy.map;
		var instant = enemy.instant;

		for(int i = 0; i < enemy.canClimbHeight; i++) {
			++tmpIdx.y;
			if(!map.isValidIndex(tmpIdx)) {
				return false;
			}

			// relativeHeight is enemy.idx.y minus tmpIdx.y minus 1, for example -2 when climbing
			// from y 3 to y 4.
			bool isCheckBlock = isExistBlock ? isExistRidabbleBlock(map, tmpIdx.x, tmpIdx.y - 1, tmpIdx.z) : isExistEnableEntryRidableFloor(map, tmpIdx, moveDir, enemy.idx.y - tmpIdx.y - 1);
			if(!isCheckBlock || !isEmpty(map, tmpIdx, enemy.height, existCheckTargets) || !isEnableEntry(map, instant, tmpIdx, moveDir)) {
				// As in the downward search, a linked floor keeps failed levels from counting, so
				// climbing continues until a level fits or the map edge is reached.
				if(isExistBlock) {
					--i;
				}
				continue;
			}
			
			toIdx = tmpIdx;
			return true;
		}
		return false;
	}

	private static bool isExistNextBlock(Enemy enemy, MapDef.DIR dir) {
		if(enemy == null) {
			return false;
		}
		// Looks at the block the enemy stands on, one below its idx, for a link to a next block in
		// dir.
		var checkIdx = enemy.idx;
		--checkIdx.y;
		IntVector3 jumpVec = IntVector3.ZERO;
		var elem = enemy.map.getMapElement(checkIdx);
		return (elem != null && elem.isExistBlock && elem.block.isExistsNext(ref jumpVec, dir));
	}
}
