/*
 * Keeps a fixed pool of ENEMY_MAX Enemy objects and spawns, updates, pauses, stuns, kills and
 * looks up enemies through it. init must run first: it builds the pool and stores the map, the
 * spawn root and the name-keyed table of EnemyInfo. Map start points are spawned by the timed
 * create, which can be called again until isCreated reports done, so spawning can spread over
 * several frames. Single enemies are spawned by name into any free slot. Every spawn needs a
 * ridable block underneath and enough empty cells above.
 */
using UnityEngine;
using System.Collections;

public class EnemyController {

	/// <summary>
	/// Value type of the enemyInfos table given to init, looked up by enemy name.
	/// </summary>
	public struct EnemyInfo {

		public EnemyDataTable.EnemyData data;
		public GameObject prefab;
		public EnemyAIData aiData;
	}

	public const int ENEMY_MAX = 32;

	private Enemy[] _enemies;
	private Hashtable _enemyInfos;
	private Transform _root;
	private Map _map;
	/// <summary>
	/// Start points spawned so far by the timed create; its next call also resumes from this index.
	/// </summary>
	private int _createdEnemyCount;

	/// <summary>
	/// Size of the pool, not the number of spawned or living enemies.
	/// </summary>
	public int enemyCount {
		get { return ( _enemies != null ) ? _enemies.Length : 0; }
	}

	public void init(
		Map map,
		PlayerController player,
		InstantController instant,
		FireController fire,
		Transform root,
		Hashtable enemyInfos,
		Enemy.IActionListener actionListner
	) {
		_map = map;
		_root = root;
		_enemyInfos = enemyInfos;

		_enemies = new Enemy[ENEMY_MAX];
		for ( int i = 0; i < _enemies.Length; i++ ) {
			Enemy enemy = new Enemy();
			// Each enemy gets its slot index as id, matching the slot that getEnemy(int) reads.
			enemy.init( i, _map, this, player, instant, fire, actionListner );
			_enemies[i] = enemy;
		}

		_createdEnemyCount = 0;
	}

	public void create( RuntimeMapData.EnemyStartPointData[] enemyStartPointDatas, float timeLimit ) {
		if ( enemyStartPointDatas == null || _enemies == null || _enemyInfos == null ) {
			return;
		}

		// Start point i always goes to slot i; start points beyond the pool size are never
		// spawned.
		for ( int i = _createdEnemyCount; i < enemyStartPointDatas.Length && i < _enemies.Length; i++ ) {
			RuntimeMapData.EnemyStartPointData data = enemyStartPointDatas[i];
			if ( !_enemyInfos.ContainsKey( data.name ) ) {
				continue;
			}

			EnemyInfo info = (EnemyInfo)_enemyInfos[data.name];
			if ( !isRidableEmptySpace( data.index, info.data.height ) ) {
				continue;
			}

			Enemy enemy = _enemies[i];
			if ( enemy == null || enemy.isInstantiated ) {
				continue;
			}

			if ( !enemy.create( _root, info, data.index, MapDef.getVector( data.direction ) ) ) {
				continue;
			}

			_createdEnemyCount++;

			// Checked only after a successful spawn, so a call that can spawn spawns at least one;
			// timeLimit is compared with realtimeSinceStartup, so it must be on that clock.
			if ( Time.realtimeSinceStartup >= timeLimit ) {
				return;
			}
		}
	}

	public bool isCreated( RuntimeMapData.EnemyStartPointData[] enemyStartPointDatas ) {
		// Done only when every start point that fits the pool is created; a point that is always
		// skipped keeps this false.
		return _enemies == null || Mathf.Min( enemyStartPointDatas.Length, _enemies.Length ) == _createdEnemyCount;
	}

	public bool create( string name, IntVector3 idx, IntVector3 forward ) {
		if ( _enemies == null || _enemyInfos == null || !_enemyInfos.Contains( name ) ) {
			return false;
		}

		EnemyInfo info = (EnemyInfo)_enemyInfos[name];

		if ( !isRidableEmptySpace( idx, info.data.height ) ) {
			return false;
		}

		// Uses the first free slot whose create succeeds; returns false when no slot accepts the
		// enemy.
		for ( int j = 0; j < _enemies.Length; j++ ) {
			Enemy enemy = _enemies[j];
			if ( enemy == null || enemy.isInstantiated ) {
				continue;
			}

			if ( !enemy.create( _root, info, idx, forward ) ) {
				continue;
			}

			return true;
		}

		return false;
	}

	public void destroy() {
		if ( _enemies == null ) {
			return;
		}

		for ( int i = 0; i < _enemies.Length; i++ ) {
			Enemy enemy = _enemies[i];
			if ( enemy == null ) {
				continue;
			}

			enemy.destroy();
			// Slots are nulled, so after destroy the controller holds no enemies until init runs
			// again.
			_enemies[i] = null;
		}
		_createdEnemyCount = 0;
	}

	public void resetAll() {
		if ( _enemies == null ) {
			return;
		}

		for ( int i = 0; i < _enemies.Length; i++ ) {
			Enemy enemy = _enemies[i];
			if ( enemy == null ) {
				continue;
			}

			enemy.reset();
		}
		// Zeroing lets the timed create spawn the start points again from the first one.
		_createdEnemyCount = 0;
	}

	public void pause() {
		if ( _enemies == null ) {
			return;
		}

		for ( int i = 0; i < _enemies.Length; i++ ) {
			Enemy enemy = _enemies[i];
			if ( enemy == null ) {
				continue;
			}

			enemy.pause();
		}
	}

	public void resume() {
		if ( _enemies == null ) {
			return;
		}

		for ( int i = 0; i < _enemies.Length; i++ ) {
			Enemy enemy = _enemies[i];
			if ( enemy == null ) {
				continue;
			}

			enemy.resume();
		}
	}

	public void update() {
		if ( _enemies == null ) {
			return;
		}

		for ( int i = 0; i < _enemies.Length; i++ ) {
			Enemy enemy = _enemies[i];
			if ( enemy == null ) {
				continue;
			}

			enemy.update();
		}
	}

	public int getLivingCount() {
		if ( _enemies == null ) {
			return 0;
		}

		int livingCount = 0;
		for ( int i = 0; i < _enemies.Length; i++ ) {
			Enemy enemy = _enemies[i];
			// A dead enemy that is still active counts as living.
			if ( enemy.isDead() && !enemy.isActive ) {
				continue;
			}

			livingCount++;
		}

		return livingCount;
	}

	public EnemyDataTable.EnemyData getEnemyData( string name ) {
		if ( _enemyInfos == null || !_enemyInfos.Contains( name ) ) {
			return null;
		}

		return ( (EnemyInfo)_enemyInfos[name] ).data;
	}

	public Enemy getEnemy( IntVector3 idx ) {
		if ( _enemies == null ) {
			return null;
		}

		Enemy enemy = null;
		// Returns only the first living enemy whose cells contain idx; stunEnemy and killEnemy act
		// on all of them.
		for ( int i = 0; i < _enemies.Length; i++ ) {
			Enemy findEnemy = _enemies[i];
			if ( findEnemy == null || findEnemy.isDead() ) {
				continue;
			}

			if ( !findEnemy.contains( idx ) ) {
				continue;
			}

			enemy = findEnemy;
			break;
		}

		return enemy;
	}

	public Enemy getEnemy( int enemyId ) {
		if ( _enemies == null || !_enemies.isValidIndex( enemyId ) ) {
			return null;
		}

		return _enemies[enemyId];
	}

	public void stunEnemy( IntVector3 idx ) {
		if ( _enemies == null ) {
			return;
		}

		for ( int i = 0; i < _enemies.Length; i++ ) {
			Enemy enemy = _enemies[i];
			if ( enemy == null || enemy.isDead() ) {
				continue;
			}

			if ( !enemy.contains( idx ) ) {
				continue;
			}

			enemy.stun();
		}
	}

	public void killEnemy( IntVector3 idx ){
		if ( _enemies == null ) {
			return;
		}

		for ( int i = 0; i < _enemies.Length; i++ ) {
			Enemy enemy = _enemies[i];
			if ( enemy == null || enemy.isDead() ) {
				continue;
			}

			if ( !enemy.contains( idx ) ) {
				continue;
			}

			enemy.kill();
		}
	}

	private bool isRidableEmptySpace( IntVector3 idx, int height ) {
		if ( _map == null ) {
			return false;
		}

		// Example: height 2 at y 5 needs a ridable block at y 4, and map elements at y 5 and y 6
		// that exist and hold no block.
		Map.MapElement block = _map.getMapElement( idx.x, idx.y - 1, idx.z );
		if ( block == null || !block.isExistBlock || !block.block.ridable ) {
			return false;
		}

		for ( int i = 0; i < height; i++ ) {
			Map.MapElement element = _map.getMapElement( idx );
			if ( element == null || element.isExistBlock ) {
				return false;
			}

			idx.y++;
		}

		return true;
	}
}
