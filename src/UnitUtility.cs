/*
 * Resolves grid-based unit movement on a Map: moveDiff and slipMove take a position and a movement
 * vector and return a corrected position whose Y sits on the block found below. Both first pass
 * the current cell through impersonateIdxByBlock, probe the four axis neighbours (moveDiff via
 * isHit, slipMove via canMove, which adds canFall), and stop the unit from pressing past the cell
 * centre toward a blocked side. moveDiff also uses correctionCorner for diagonal moves. The
 * private helpers read cells through Map.getMapElement, and each handles a null element
 * explicitly.
 */
using UnityEngine;


public static class UnitUtility {

	private const float REPULSION_FROM_PILLERS_MIN = 1.0f;


	/// <summary>
	/// 移動ベクトル先の位置を計算する
	/// </summary>
	/// <param name="map">ゲームマップ</param>
	/// <param name="curPos">現在位置</param>
	/// <param name="diff">移動ベクトル</param>
	/// <param name="nextPos">移動ベクトル先の位置</param>
	public static void moveDiff( Map map, Vector3 curPos, Vector3 diff, Bit32 checkTarget, out Vector3 nextPos, out IntVector3 nextIndex )
	{
		// The defaults are set before the null-map return, so both out values are assigned on
		// every path and a missing map leaves the unit where it is.
		nextPos = curPos;
		nextIndex = MapUtility.posToIndex( nextPos );

		//マップがない場合は移動しない
		if( map == null )
		{
			return;
		}
		
		//現在位置のインデックスを算出する
		IntVector3 curIndex = MapUtility.posToIndex( curPos );
		//現在位置が存在するブロックがハメゾーンだった場合は、対外側の位置のインデックスで算出
		impersonateIdxByBlock( map, ref curIndex );
		
		//現在位置のインデックスから位置を算出する
		Vector3 curCenter = MapUtility.indexToPos( curIndex );
		
		//移動ベクトルを足して移動後の座標を算出
		Vector3 tempPos = curPos + diff;
		
		//現在位置のブロックをもとに、移動する先のブロックが通行可能かどうかを判定する
		IntVector3 hitIndex ;
		// Each neighbour test runs from the substituted current cell; hitIndex is overwritten by
		// every call and only the four booleans are used below.
		bool isHitPlusZ  = isHit( map, curIndex, 0, 1,  checkTarget, out hitIndex );
		bool isHitMinusZ = isHit( map, curIndex, 0, -1, checkTarget, out hitIndex );
		bool isHitPlusX  = isHit( map, curIndex, 1, 0,  checkTarget, out hitIndex );
		bool isHitMinusX = isHit( map, curIndex, -1, 0, checkTarget, out hitIndex );
		// deltaTime sets how far the unit is pulled toward the cell centre, and Mathf.Min caps
		// that fraction at 1 so a long frame cannot overshoot the centre.
		float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;

		//壁方向を向いているときは引っ掛からる足が止まってしまう事があるので、
		//先に移動してみて領域に完全に引っかかる前に、移動する

		Vector3 buf = diff;
		// When the step heads toward a blocked Z neighbour and would end past the centre line, it
		// becomes a pure X slide of the full step length (right when diff.x is zero) and Z eases
		// toward the centre; with deltaTime 0.02 and the unit 0.5 off centre, Z moves 0.01 closer.
		if( (isHitPlusZ == true && tempPos.z > curCenter.z && buf.z >= 0.0f) 
			|| ( isHitMinusZ == true && tempPos.z < curCenter.z && buf.z <= 0.0f ) )
		{
			//x方向には進む
			tempPos = curPos + ( ( buf.x < 0.0f )? Vector3.left:Vector3.right ) * diff.magnitude;
			
			//エイヤで中心に近づくように移動する
			float tempCenterOffset = curCenter.z - tempPos.z ;
			tempPos.z += tempCenterOffset*Mathf.Min(1.0f,deltaTime);
		}
		
		// This test reads tempPos as the Z branch left it, and when it fires it rebuilds tempPos
		// from curPos, so a Z-axis slide replaces any X slide from above.
		if( (isHitPlusX == true && tempPos.x > curCenter.x && buf.x >= 0.0f) 
			|| ( isHitMinusX == true && tempPos.x < curCenter.x && buf.x <= 0.0f ) )
		{
			//z方向には進む
			tempPos = curPos + ( ( buf.z < 0.0f )? Vector3.back:Vector3.forward ) * diff.magnitude;

			//エイヤで中心に近づくように移動する
			float tempCenterOffset = curCenter.x - tempPos.x ;
			tempPos.x += tempCenterOffset*Mathf.Min(1.0f,deltaTime);
		}
		
		//壁に引っ掛かりそうならば、角から入って立ち往生しないように調整する;
		Vector3 targetPos = curPos;
		Vector3 diffDir = diff.normalized;
		// For a flat direction (x,0,z), cosQ equals z and cros.y equals x, so the branches choose
		// the diagonal quadrant from the two signs; axis-aligned or zero moves fail the strict
		// tests and get no corner correction.
		float cosQ = Vector3.Dot( Vector3.forward, diffDir );
		Vector3 cros = Vector3.Cross( Vector3.forward, diffDir );

		if( cros.y > 0 && cosQ > 0 && cosQ < 1 )	//第1象限
		{
			// In this branch and the three below, a successful corner correction replaces tempPos
			// entirely and discards any wall slide computed above.
			if( correctionCorner( map, curPos, diff, curIndex, curCenter, 1, 1, out targetPos ) )
			{
				tempPos = targetPos;
			}
		}
		else if(  cros.y < 0 && cosQ > 0 && cosQ < 1 )	//第2象限
		{
			if( correctionCorner( map, curPos, diff, curIndex, curCenter, -1, 1, out targetPos ) )
			{
				tempPos = targetPos;
			}
		}
		else if(  cros.y > 0 && cosQ > -1 && cosQ < 0 )	//第3象限
		{
			if( correctionCorner( map, curPos, diff, curIndex, curCenter, 1, -1, out targetPos ) )
			{
				tempPos = targetPos;
			}
		}
		else if( cros.y < 0 && cosQ > -1 && cosQ < 0 )	//第4象限
		{
			if( correctionCorner( map, curPos, diff, curIndex, curCenter, -1, -1, out targetPos ) )
			{
				tempPos = targetPos;
			}
		}
		
		//移動可能ならば、移動する
		//移動可能範囲に地面がなく浮いている場合は落下する
		IntVector3 tempIndex = MapUtility.posToIndex( tempPos );
		Map.MapElement mapElement = null;
		// The search starts one cell above the destination so a block the unit steps up onto is
		// found, then walks down until it meets a block or leaves the map.
		tempIndex.y ++;
		for(;;)
		{
			mapElement = map.getMapElement( tempIndex );
			
			if( mapElement == null )
			{
				break;
			}
			
			if( mapElement.isExistBlock == true )
			{
				break;
			}
			
			tempIndex.y --;
		}
	
		//落下したブロックの高さ分、Y座標も調整する
		if( mapElement != null )
		{
			// If the walk left the map, mapElement is null and Y keeps the value computed above.
			tempPos.y = mapElement.block.getUnitOnPosY(tempPos);
		}
		
		//最終移動箇所のインデックスを算出し、ハメゾーンブロックにいるかどうかを調べる
		tempIndex = MapUtility.posToIndex(tempPos);
		// The returned index goes through the same substitution as the starting cell.
		impersonateIdxByBlock( map, ref tempIndex );

		nextPos = tempPos;
		nextIndex = tempIndex;
	}

	/// <summary>
	/// Moves pos by diff in place and returns true only when no hit flag was raised; pos is still
	/// updated on a hit, and is left untouched only when map is null or the downward search reaches
	/// a null element.
	/// </summary>
	public static bool slipMove(Map map, ref Vector3 pos, Vector3 diff, Bit32 checkTarget)
	{
		if (map == null)
		{
			return false;
		}

		Vector3 tempPos = pos;
		IntVector3 curIndex = MapUtility.posToIndex(tempPos);
		impersonateIdxByBlock(map, ref curIndex);
		Vector3 center = MapUtility.indexToPos(curIndex);
		Vector3 tempPos2 = tempPos + diff;
		bool blockedPlusZ = !canMove(map, curIndex, 0, 1, checkTarget);
		bool blockedMinusZ = !canMove(map, curIndex, 0, -1, checkTarget);
		bool blockedPlusX = !canMove(map, curIndex, 1, 0, checkTarget);
		bool blockedMinusX = !canMove(map, curIndex, -1, 0, checkTarget);
		bool hitPlusZ = false;
		bool hitMinusZ = false;
		bool hitPlusX = false;
		bool hitMinusX = false;

		// A hit needs a strictly nonzero component toward the blocked side and a target past the
		// centre, and at most one flag per axis pair can be set.
		if (blockedPlusZ && tempPos2.z > center.z && diff.z > 0f)
		{
			hitPlusZ = true;
		}
		else if (blockedMinusZ && tempPos2.z < center.z && diff.z < 0f)
		{
			hitMinusZ = true;
		}

		if (blockedPlusX && tempPos2.x > center.x && diff.x > 0f)
		{
			hitPlusX = true;
		}
		else if (blockedMinusX && tempPos2.x < center.x && diff.x < 0f)
		{
			hitMinusX = true;
		}

		Vector3 newVec = diff;

		// newVec turns the step into a full-length slide along the free axis, picked by the sign
		// of the other component; when that component is zero, newVec stays equal to diff, and an
		// X hit overrides a Z hit.
		if (hitPlusZ || hitMinusZ)
		{
			float dotRight = Vector3.Dot(diff, Vector3.right);
			if (dotRight > 0f)
			{
				newVec = Vector3.right * diff.magnitude;
			}
			else if (dotRight < 0f)
			{
				newVec = Vector3.left * diff.magnitude;
			}
		}

		if (hitPlusX || hitMinusX)
		{

			float dotForward = Vector3.Dot(diff, Vector3.forward);
			if (dotForward > 0f)
			{
				newVec = Vector3.forward * diff.magnitude;
			}
			else if (dotForward < 0f)
			{
				newVec = Vector3.back * diff.magnitude;
			}
		}

		// Example: diff (0.3,0,0.2) with +Z blocked and the target past the centre gives newVec
		// (0.36,0,0); its z of 0 passes >= 0, so z is pinned to center.z while x keeps the full
		// 0.3 from diff.
		if ((blockedPlusZ && tempPos2.z > center.z && newVec.z >= 0f) || (blockedMinusZ && tempPos2.z < center.z && newVec.z <= 0f))
		{
			tempPos2.z = center.z;
		}
		if ((blockedPlusX && tempPos2.x > center.x && newVec.x >= 0f) || (blockedMinusX && tempPos2.x < center.x && newVec.x <= 0f))
		{
			tempPos2.x = center.x;
		}

		IntVector3 nextIndex = MapUtility.posToIndex(tempPos2);
		Map.MapElement mapElement = null;
		// Unlike moveDiff, the search starts at the target's own level and goes no lower than two
		// levels below the current cell.
		while (nextIndex.y >= curIndex.y - 2)
		{
			mapElement = map.getMapElement(nextIndex);
			if (mapElement == null)
			{
				return false;
			}
			if (mapElement.isExistBlock)
			{
				break;
			}
			nextIndex.y--;
		}

		if (mapElement.isExistBlock)
		{
			tempPos2.y = mapElement.block.getUnitOnPosY(tempPos2);
		}
		else
		{
			// With no block in that range, the unit keeps its previous height instead of dropping.
			tempPos2.y = pos.y;
		}

		nextIndex = MapUtility.posToIndex(tempPos2);
		impersonateIdxByBlock(map, ref nextIndex);
		pos = tempPos2;

		return !(hitPlusZ || hitMinusZ || hitPlusX || hitMinusX);
	}
	
	/// <summary>
	/// インデックスの位置がハメゾーンであれば、
	/// ハメゾーン外に位置インデックスを補正する
	/// </summary>
	/// <param name="map">ゲームマップ</param>
	/// <param name="index">インデックス格納先</param>
	private static void impersonateIdxByBlock( Map map, ref IntVector3 index )
	{
		// Only an occupied cell can redirect the index; its block's getImpersonateIdx picks the
		// replacement, while empty or out-of-map cells leave the index as is.
		Map.MapElement mapElement = map.getMapElement(index);
		if( mapElement == null || mapElement.isExistBlock == false )
		{
			return;
		}

		index = mapElement.block.getImpersonateIdx(index);
	}


	/// <summary>
	/// 移動先が 空中移動不可 or 空中移動可能場合で、 テラスブロックかどうか
	/// 
	/// テラスブロックの上部に移動した場合は、テラスブロックではないと判定される
	/// </summary>
	/// <param name="map"></param>
	/// <param name="index"></param>
	/// <returns></returns>
	private static bool isExistsRidableBlock( Map map, IntVector3 index, MapDef.DIR dir, int relativeHeight )
	{
		Map.MapElement mapElement = map.getMapElement( index );
		if( mapElement == null || mapElement.isExistBlock == false )
		{
			return false;
		}
		Block block = mapElement.block;
		// True only when a block exists and both ridableUnit and enableEntryUnit accept this
		// direction and relativeHeight.
		return block.ridableUnit( dir ) && block.enableEntryUnit(dir, relativeHeight) ;
	}

	/// <summary>
	/// 移動先のブロックが 空中移動可能テラスブロック 以外
	/// </summary>
	/// <param name="map"></param>
	/// <param name="index"></param>
	/// <param name="dir"></param>
	/// <param name="relativeHeight"></param>
	/// <returns></returns>
	private static bool isExistsNonRidableBlock( Map map, IntVector3 index, MapDef.DIR dir, int relativeHeight, Bit32 checkTarget )
	{
		Map.MapElement mapElement = map.getMapElement( index );
		if( mapElement == null )
		{
			return false;
		}

		// With the XYBOMB bit set, a bomb counts even in a cell that has no block, which is why
		// this check comes before the empty-cell return.
		if( checkTarget.isUp((int)BlockDef.CheckType.XYBOMB) == true && mapElement.isExistBomb( false ) )
		{
			return true;
		}

		if( mapElement.isExistBlock == false )
		{
			return false;
		}
		Block block = mapElement.block;
		// Past the bomb check, this is the negation of isExistsRidableBlock's test for an existing
		// block.
		return block.ridableUnit(dir) == false || block.enableEntryUnit(dir, relativeHeight) == false;
	}

	private static bool isExistsHitBlockOne( Map map, IntVector3 index, Bit32 checkTarget )
	{
		Map.MapElement mapElement = map.getMapElement( index );
		// A cell outside the map counts as a hit, as does any block, whatever its ridable
		// settings.
		if( mapElement == null || mapElement.isExistBlock == true )
		{
			return true;
		}

		if( checkTarget.isUp((int)BlockDef.CheckType.XYBOMB) == true && mapElement.isExistBomb( false ) )
		{
			return true;
		}

		return false;
	}


	/// <summary>
	/// 移動しようとしているブロックが 出口ブロック & 先には移動できないブロック がある
	/// </summary>
	/// <param name="map"></param>
	/// <param name="index"></param>
	/// <param name="dir"></param>
	/// <returns></returns>
	private static bool isExistsSpecialBlockNext( Map map, IntVector3 index, MapDef.DIR dir )
	{
		Map.MapElement mapElement = null;
		// Walks down from the given cell to the first block at or below it, and returns false on
		// reaching a null element.
		for (;;)
		{
			mapElement = map.getMapElement(index);
			if( mapElement == null )
			{
				return false;
			}
			if( mapElement.isExistBlock == true )
			{
				break;
			}
			index.y -- ;
		}

		IntVector3 offset = IntVector3.ZERO;
		Block block = mapElement.block;
		// isExistsNext gets a zero offset and the block under the given index; isHit passes the
		// current cell, so this judges the unit's own column, not the neighbour.
		return block.isExistsNext(ref offset, dir);
	}

	/// <summary>
	/// 現在地のブロックが出口を考慮しているブロックかどうか
	/// </summary>
	/// <param name="map"></param>
	/// <param name="index"></param>
	/// <param name="dir"></param>
	/// <returns></returns>
	private static bool isEnableExitInBlock( Map map, IntVector3 index, MapDef.DIR dir )
	{
		Map.MapElement mapElement = null;
		for (;;)
		{
			mapElement = map.getMapElement(index);
			if( mapElement == null )
			{
				return false;
			}
			if( mapElement.isExistBlock == true )
			{
				break;
			}
			index.y -- ;
		}

		Block block = mapElement.block;
		// The result comes from the first block at or below index, found by the same downward walk
		// as isExistsSpecialBlockNext.
		return block.enableExitUnit(dir);;
	}

	/// <summary>
	/// 現在のインデックスで移動ベクトルを与えた時、そこが通行できない場所だったら
	/// true を返す
	/// </summary>
	/// <param name="map"></param>
	/// <param name="index"></param>
	/// <param name="offsetX"></param>
	/// <param name="offsetZ"></param>
	/// <returns></returns>
	private static bool isHit( Map map, IntVector3 index, int offsetX, int offsetZ, Bit32 checkTarget, out IntVector3 nextIndex )
	{
		// Checks run in a fixed order and the first decisive one wins: a special block in the
		// current column allows the move outright, then come exit permission, headroom above the
		// neighbour, the neighbour at the same level, a step up, and last a step down of one or
		// two levels.
		IntVector3 offset = new IntVector3( offsetX, 0, offsetZ);
		nextIndex = index;
		nextIndex += offset;
		
		MapDef.DIR dir = MapDef.getDir( offset );
		if( isExistsSpecialBlockNext( map, index, dir ) )
		{
			return false;
		}

		//通過できないブロック
		if( isEnableExitInBlock( map, index, dir ) == false )
		{
			return true;
		}
		
		//移動しようとしている場所に何か当たり判定のあるものがある
		IntVector3 upNextIndex = nextIndex;
		upNextIndex.y ++;
		if( isExistsHitBlockOne( map, upNextIndex, checkTarget ) == true )
		{
			return true;
		}
		
		//次の移動先のブロックのチェック
		int height = index.y - nextIndex.y;
		//テラスブロック以外のブロックがあるかどうか
		if( isExistsNonRidableBlock( map, nextIndex, dir, height, checkTarget ) )
		{
			return true;
		}

		//テラスブロックかどうかチェック
		if( isExistsRidableBlock( map, nextIndex, dir, height ) )
		{
			//テラスブロックならば、
			//次の移動ブロックの上のブロックの有無をチェック
			nextIndex = upNextIndex;
			//テラスブロックの上のさらに上のブロックのチェック
			upNextIndex.y ++;
			if( isExistsHitBlockOne( map, upNextIndex, checkTarget ) == true )
			{
				return true;
			}
			//テラスブロックからさらに上にのぼれるかどうか
			IntVector3 upUpIndex = index;
			upUpIndex.y += 2;
			return isExistsHitBlockOne( map, upUpIndex, checkTarget );
		}

		IntVector3 lowerNextIndex = nextIndex;
		//次が地上
		lowerNextIndex.y --;

		// height becomes 1 for the first level down and is not recomputed for the second.
		height = index.y - lowerNextIndex.y;
		//次の地面がテラスブロックかどうかをチェック
		if( isExistsRidableBlock( map, lowerNextIndex, dir, height ) )
		{
			//地上ならば、問題なく進める
			return false;
		}
		
		//次の地面がテラスブロック以外のブロックがあるかどうか
		if( isExistsNonRidableBlock( map, lowerNextIndex, dir, height, checkTarget ) )
		{
			return true;
		}

		//次の地面の移動先の変更し、テラスブロックがあるかどうかチェック
		nextIndex = lowerNextIndex;
		lowerNextIndex.y --;
		
		if( isExistsRidableBlock( map, lowerNextIndex, dir, height ) )
		{
			//移動できる
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// 現在のインデックスの位置から、与えられた移動ベクトルを与えたとき、
	/// 現在の移動方向に滑って移動できるかどうか
	/// </summary>
	/// <param name="map"></param>
	/// <param name="index"></param>
	/// <param name="offsetX"></param>
	/// <param name="offsetZ"></param>
	/// <returns></returns>
	private static bool canMove(Map map, IntVector3 index, int offsetX, int offsetZ, Bit32 checkTarget )
	{
		IntVector3 nextIndex = IntVector3.ZERO;
		//移動できる場所
		if( isHit( map, index, offsetX, offsetZ, checkTarget, out nextIndex ) == false )
		{
			return true;
		}
		
		//移動先で上昇できない移動できない
		if( nextIndex.y != index.y-1 )
		{
			return false;
		}
		
		// canFall then inspects that cell one level down and the column beneath it.
		return canFall( map, nextIndex );
	}

	
	/// <summary>
	/// 落下できるかどうか
	/// </summary>
	/// <param name="map"></param>
	/// <param name="lowerIndex">元の座標より一つ下方の位置</param>
	/// <returns></returns>
	private static bool canFall( Map map, IntVector3 lowerIndex )
	{
		if( map == null )
		{
			return false;
		}

		Map.MapElement mapElement = map.getMapElement( lowerIndex );
		if( mapElement == null )
		{
			return false;
		}
		
		//ブロックがあったら落下できない
		if( mapElement.isExistBlock == true )
		{
			Block block = mapElement.block;
			//空中移動不可
			if( block.ridable == true )
			{
				return true;
			}

			if( block.isHell == true )
			{
				return true;
			}

			return false;
		}
		
		//ブロックがなければ落下させる
		return canFall( map, lowerIndex - IntVector3.AXIS_Y );
	}


	/// <summary>
	/// ユニットの斜め移動時の角からの侵入を補正する
	/// </summary>
	/// <param name="map"></param>
	/// <param name="curPos"></param>
	/// <param name="vec"></param>
	/// <param name="curIndex"></param>
	/// <param name="curCenter"></param>
	/// <param name="offsetX"></param>
	/// <param name="offsetZ"></param>
	/// <param name="pos"></param>
	/// <returns></returns>
	private static bool correctionCorner(Map map, Vector3 curPos, Vector3 vec, IntVector3 curIndex, Vector3 curCenter, int offsetX, int offsetZ, out Vector3 pos)
	{
		pos = curPos;

		if (map == null)
		{
			return false;
		}

		// If curPos is exactly at the centre, curDir is zero, dot is 0, and correction goes on.
		Vector3 curDir = (curPos - curCenter).normalized;
		Vector3 vecDir = vec.normalized;

		//移動前のブロック内での位置の方向と
		//移動のするベクトルの方向が反対向きならば補正しない
		float dot = Vector3.Dot(vecDir, curDir);
		if (dot < 0)
		{
			return false;
		}

		// offset is the diagonal neighbour one level up, and the first lookup is one level higher
		// still, two above the current cell.
		IntVector3 offset = curIndex + new IntVector3(offsetX, 1, offsetZ);
		Map.MapElement mapElement = map.getMapElement(offset + IntVector3.AXIS_Y);
		
		//移動しようとしている入り口1個上にブロックがあるか範囲外ならば、
		//軸方向の移動に補正する
		if (mapElement == null || mapElement.isExistBlock == true)
		{
			// Snapping keeps the full length along the larger component, and ties go to Z:
			// (0.2,0,0.1) becomes (0.224,0,0) and (0.1,0,0.1) becomes (0,0,0.141).
			if (Mathf.Abs(vec.x) > Mathf.Abs(vec.z))
			{
				vec = ((vec.x > 0) ? Vector3.right : Vector3.left) * vec.magnitude;
			}
			else
			{
				vec = ((vec.z > 0) ? Vector3.forward : Vector3.back) * vec.magnitude;
			}
			pos = curPos + vec;

			return true;
		}


		Map.MapElement lowerMapElement = mapElement;
		// Visits the diagonal column from the current level down to two below, pairing each cell
		// with the one above it; a ridable block under an empty cell means the unit can stand
		// there, so the diagonal move is kept.
		for (int i = 0; i < 3; i++)
		{
			offset.y--;

			mapElement = map.getMapElement(offset);

			//上が空いていて、その下に乗れるブロックがあるならば補正しない
			if (mapElement != null && mapElement.isExistBlock && mapElement.block.ridable
				&& lowerMapElement != null && lowerMapElement.isExistBlock == false)
			{
				return false;
			}
			lowerMapElement = mapElement;
		}

		// No standable cell was found, so the move is snapped to an axis as above.
		if (Mathf.Abs(vec.x) > Mathf.Abs(vec.z))
		{
			vec = ((vec.x > 0) ? Vector3.right : Vector3.left) * vec.magnitude;
		}
		else
		{
			vec = ((vec.z > 0) ? Vector3.forward : Vector3.back) * vec.magnitude;
		}
		pos = curPos + vec;

		return true;
	}
}
