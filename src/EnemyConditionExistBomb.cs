/*
 * Tests for a nearby bomb through a pluggable search: at the enemy's own cell, along its facing
 * line, or in four directions. The line and cross searches step cell by cell and, at each step,
 * scan the heights the enemy could stand at, from canFallHeight below to canClimbHeight above. A
 * spot counts when it has ridable ground and no block or enemy within the enemy's height.
 * SearchCross also stores the found bomb as the enemy's target.
 */
using UnityEngine;

// 爆弾があるか
public class EnemyConditionExistBomb : IEnemyCondition
{
	public interface ISearch
	{
		bool isExist(Enemy enemy);
	}

	private ISearch _search = null;

	public EnemyConditionExistBomb(ISearch search)
	{
		_search = search;
	}
	public bool isEnable(Enemy enemy, IEnemyProcess process)
	{
		// Without a search strategy the condition never holds.
		if(_search == null){ return false; }
		return _search.isExist(enemy);
	}

	// 現在地点にいるか
	public class SearchCurPos : ISearch
	{
		public SearchCurPos()
		{}
		public bool isExist(Enemy enemy)
		{
			Map.MapElement me = enemy.map.getMapElement(enemy.idx);
			if(me == null){ return false; }
			return me.isExistBomb(true);
		}
	}
	// 直線上に敵キャラから指定した数だけ爆弾が存在しているか
	public class SearchLine : ISearch
	{
		private int _distance = 0;

		public SearchLine(int distance)
		{
			_distance = distance;
		}

		public bool isExist(Enemy enemy)
		{
			Map map		= enemy.map;

			IntVector3 idx = enemy.idx;
			IntVector3 f	= enemy.forward;
			int cl		= enemy.canClimbHeight;
			int cf		= enemy.canFallHeight;
			// Number of levels scanned per step; for example, climb 1 and fall 2 give 4 levels,
			// from y-2 to y+1.
			int total	= cl + cf + 1;

			for(int i=0; i<_distance; i++)
			{
				idx += f;

				IntVector3 checkLowerIdx = idx;
				checkLowerIdx.y -= cf;
				bool isHitBomb = false;

				for(int ii=0; ii<total; ii++, checkLowerIdx.y++)
				{
					// 地面の確認
					if(!EnemyUtils.isExistRidabbleBlock(
						map, checkLowerIdx.x, checkLowerIdx.y - 1, checkLowerIdx.z))
					{ continue; }
					// 対象にかぶる物がないか確認
					if(!EnemyUtils.isEmpty(
						enemy.map,
						checkLowerIdx,
						enemy.height,
						MapDef.BIT_BLOCK_AND_ENEMY))
					{ continue; }
					// idx follows each standable level, so the walk follows the terrain; when
					// several levels are standable, the highest one scanned wins.
					idx = checkLowerIdx;
					
					// 爆弾があったら
					Map.MapElement me = map.getMapElement(checkLowerIdx);
					if(me == null){ continue; }
					if(!me.isExistBomb(true)){ continue; }
					
					isHitBomb = true;
					break;
				}
				if(isHitBomb)
				{
					return true;
				}
				// The line ends when the cells at idx fail isEmpty's default test.
				if(!EnemyUtils.isEmpty(enemy.map, idx, enemy.height))
				{
					return false;
				}
			}
			return false;
		}
	}
	//クロス状に敵キャラから指定した数だけ爆弾が存在しているか
	public class SearchCross : ISearch
	{
		private int _distance = 0;

		public SearchCross(int distance)
		{
			_distance = distance;
		}

		public bool isExist(Enemy enemy)
		{
			Map map				= enemy.map;
			IntVector3 dir	 	= enemy.forward;
			int canClimbHeight	= enemy.canClimbHeight;
			int canFallHeight	= enemy.canFallHeight;
			int total			= canClimbHeight + canFallHeight + 1;

			// Crossing forward with down gives a sideways axis, so the four entries cover front,
			// back and both sides.
			IntVector3 sideDir	= IntVector3.cross(enemy.forward, -IntVector3.AXIS_Y);
			// 判定する方向の種類
			IntVector3[] directions =
			{
				dir,
				-dir,
				sideDir,
				-sideDir
			};
			// 方向ごとに判定
			for(int i=0; i<directions.Length; i++)
			{
				IntVector3 idx 		= enemy.idx;
				IntVector3 checkDir	= directions[i];
				
				// 距離だけ方向に距離の数だけ判定
				for(int ii=0; ii<_distance; ii++)
				{
					idx += checkDir;
					// Starts one level below the lowest, because the loop raises y before each
					// check; with a fall height of 1, checks start at y-1.
					idx.y -= canFallHeight + 1;
					
					Bomb existBomb = null;
					
					for(int t=0; t<total; t++)
					{
						idx.y++;
						// 地面の確認
						if(!EnemyUtils.isExistRidabbleBlock(map, idx.x, idx.y - 1, idx.z))
						{ continue; }
						
						// 対象にかぶる物がないか確認
						if(!EnemyUtils.isEmpty(enemy.map, idx, enemy.height, MapDef.BIT_BLOCK_AND_ENEMY))
						{ continue; }

						// 対象に爆弾があるか
						Map.MapElement me = map.getMapElement(idx);
						// Unlike SearchLine, the first standable level ends the scan whether or
						// not it holds a bomb.
						if(me == null){ break; }
						if(!me.isExistBomb(true)){ break; }
						
						existBomb = me.bomb;
						break;
					}
					if(existBomb != null)
					{
						enemy.target = existBomb;
						return true;
					}

					// ブロックがあったらその先は判定しない
					if(
						!EnemyUtils.isExistRidabbleBlock(map, idx.x, idx.y - 1, idx.z) ||
						!EnemyUtils.isEmpty(map, idx, enemy.height))
					{
						break;
					}
				}
			}
			return false;
		}
	}
}
