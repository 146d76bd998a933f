/*
 * Creates and drives up to eight players for a match. init builds a Player for each slot named in
 * playerIndices, each with a mode-specific item table from createPlayerItem. create then builds
 * their scene objects a few at a time under a real-time limit, so the work can spread over several
 * frames. update runs each frame in phases: requests for everyone, then update, then postUpdate,
 * then a trophy check. Every other method loops over the fixed slots or looks one up, and always
 * skips empty slots. getCameraTargets supplies the battle camera with player positions and area
 * camera points.
 */
using UnityEngine;

public class PlayerController : BattleCameraController.ITargets
{
	public const string SOUND_CATEGORY_SE_FOOT = "se_foot";
	/// <summary>
	/// Serves two purposes: it scales the input delay into moveDiffDelay, and it is passed as the
	/// time argument when footstep ducking is set and reset.
	/// </summary>
	private const float MOVE_DIFF_DELAY_MITIGATION = 0.5f;
	private const int MOVE_DIFF_DELAY_MAX = 4;

	private RuntimeMapData.AreaData[] _areas;
	private Player[] _players;
	/// <summary>
	/// Counts slots that create has handled, including empty ones, so create can resume where it
	/// stopped and isCreated can compare against playerMax.
	/// </summary>
	private int _createdPlayerCount;

	public int playerMax{ get{ return (_players == null) ? 0 : _players.Length; } }
	/// <summary>
	/// Also true when no player array exists, for example before init or after destroy, because
	/// there is nothing left to create.
	/// </summary>
	public bool isCreated{ get{ return ( _players == null || playerMax == _createdPlayerCount ); } }
	public RevengeCartController revengeCartController{ get; set; }

	/// <summary>
	/// Returns the item table for a mode, or null for INVALID or any unlisted value. STORY caps
	/// every type at 128. BATTLE caps several types at 1 and uses ANY_ONE for REMOTE, PENETRATION
	/// and ELASTICITY. GRAND_PRIX lists only SKULL and CRYSTAL.
	/// </summary>
	public static PlayerItemBase.Info[] createPlayerItem(SCENE_TYPE sceneType)
	{
		PlayerItemBase.Info[] infos = null;
		switch( sceneType )
		{
		case SCENE_TYPE.STORY:
			infos = new PlayerItemBase.Info[]{
				new PlayerItemBase.Info( ItemTypedef.TYPE.FIRE_UP,		PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.FIRE_DOWN,	PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.FIRE_FULL,	PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.BOMB_UP,		PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.BOMB_DOWN,	PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.SPEED_UP,		PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.SPEED_DOWN,	PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.PUNCH,		PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.POWER_GLOVE,	PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.KICK,			PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.REMOTE,		PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.PENETRATION,	PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.SKULL,		PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.ELASTICITY,	PlayerItemBase.POS_TYPE.MULTI, 128 ),
			}; break;

		case SCENE_TYPE.BATTLE:
			infos = new PlayerItemBase.Info[]{
				new PlayerItemBase.Info( ItemTypedef.TYPE.FIRE_UP,		PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.FIRE_DOWN,	PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.FIRE_FULL,	PlayerItemBase.POS_TYPE.MULTI, 1   ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.BOMB_UP,		PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.BOMB_DOWN,	PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.SPEED_UP,		PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.SPEED_DOWN,	PlayerItemBase.POS_TYPE.MULTI, 128 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.PUNCH,		PlayerItemBase.POS_TYPE.MULTI, 1   ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.POWER_GLOVE,	PlayerItemBase.POS_TYPE.MULTI, 1   ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.KICK,			PlayerItemBase.POS_TYPE.MULTI, 1   ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.REMOTE,		PlayerItemBase.POS_TYPE.ANY_ONE, 1 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.PENETRATION,	PlayerItemBase.POS_TYPE.ANY_ONE, 1 ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.SKULL,		PlayerItemBase.POS_TYPE.MULTI, 1   ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.ELASTICITY,	PlayerItemBase.POS_TYPE.ANY_ONE, 1 ),
			}; break;

		case SCENE_TYPE.GRAND_PRIX:
			infos = new PlayerItemBase.Info[]{
				new PlayerItemBase.Info( ItemTypedef.TYPE.SKULL,		PlayerItemBase.POS_TYPE.MULTI, 1   ),
				new PlayerItemBase.Info( ItemTypedef.TYPE.CRYSTAL,		PlayerItemBase.POS_TYPE.MULTI, 128 ),
			}; break;

		default: break;
		}
		return infos;
	}

	public void init(
		Map map,
		Controllers ctrls,
		int[] playerIndices,
		Player.IChangeParamsListener[] paramsListeners,
		Player.IActionListener[] actionListeners,
		SCENE_TYPE sceneType,
		uint inputDelay = 0,
		bool repelNoWorkItems = false )
	{
		if( playerIndices == null )
		{
			return;
		}
	
		// Footstep sound ducking is applied only in BATTLE and GRAND_PRIX. destroy resets it
		// regardless of mode.
		if( sceneType == SCENE_TYPE.BATTLE || sceneType == SCENE_TYPE.GRAND_PRIX )
		{
			SoundManager sm = SoundManager.getInstance();
			sm.setDucking( SOUND_CATEGORY_SE_FOOT, 0f, MOVE_DIFF_DELAY_MITIGATION );
		}
		
		// Example: inputDelay 3 gives 1.5, which rounds up to 2. inputDelay 10 gives 5, which is
		// clamped to the maximum of 4.
		int moveDiffDelay = Mathf.Clamp( Mathf.CeilToInt( (float)inputDelay * MOVE_DIFF_DELAY_MITIGATION ), 0, MOVE_DIFF_DELAY_MAX );
		// Casting a uint above int.MaxValue gives a negative int, and Max clamps that to 0.
		int putBombDelay = Mathf.Max( (int)inputDelay, 0 );
		
		// Always eight slots, and slot i holds the player whose index is i, whatever the length of
		// playerIndices.
		_players = new Player[8];
		
		int iPlayer = 0;
		for( int i = 0; i < 8; i++ )
		{
			// playerIndices must be ascending. The loop advances through it only on a match.
			// Example: [0,2,5] fills slots 0, 2 and 5. With [2,0], only slot 2 is filled, because
			// 0 is expected after slot 0 has passed.
			if( !playerIndices.isValidIndex( iPlayer ) || i != playerIndices[iPlayer] )
			{
				_players[i] = null;
				continue;
			}

			PlayerItemBase playerItem = null;
			PlayerItemBase.Info[] infos = createPlayerItem( sceneType );
			switch( sceneType )
			{
			case SCENE_TYPE.STORY:		playerItem = new PlayerItemStory();		break;
			case SCENE_TYPE.BATTLE:		playerItem = new PlayerItemBattle();	break;
			case SCENE_TYPE.GRAND_PRIX:	playerItem = new PlayerItemBattle();	break;
			default: break;
			}
			playerItem.init( infos, 128 );

			Player player = new Player();
			player.init(new Player.InitParams()
				{
					playerIndex	= i,
					settings	= new Player.Settings()
					{
						moveDiffDelay	= moveDiffDelay,
						putBombDelay	= putBombDelay,
						repelNoWorkItems = repelNoWorkItems,
					},
					playerItem	= playerItem,
					playerCtrl	= this,
					enemyCtrl	= ctrls.enemyCtrl,
					bombCtrl	= ctrls.bombCtrl,
					instantCtrl	= ctrls.instantCtrl,
					playerItemDropCtrl = ctrls.playerItemDropCtrl,
					itemCtrl	= ctrls.itemCtrl,
					fireCtrl	= ctrls.fireCtrl,
					map 		= map,
					paramsListeners = paramsListeners,
					actionListeners = actionListeners,
				});
			_players[i] = player;
			iPlayer++;
		}

		// Resetting the count makes the next create calls start again from slot 0.
		_createdPlayerCount = 0;
	}

	public void initCameraTargetArea( RuntimeMapData.AreaData[] areas )
	{
		_areas = areas;
	}

	/// <summary>
	/// Resumes from _createdPlayerCount, and infos is indexed by slot. If infos has fewer than
	/// eight entries, the count stops short and isCreated stays false.
	/// </summary>
	public void create( Player.CreateInfo[] infos, Transform root, float timeLimit )
	{
		if( _players == null || infos == null )
		{
			return;
		}
		
		int playerCount = _players.Length;
		for( int i = _createdPlayerCount; i < playerCount; i++ )
		{
			if( i >= infos.Length )
			{
				break;
			}

			// The count is incremented before the null check, so empty slots count as handled
			// without costing time.
			_createdPlayerCount++;

			if( _players[i] == null )
			{
				continue;
			}

			_players[i].create( infos[i], root );

			// The time check comes after a player is built, so each call builds at least one
			// player even when it starts past the limit.
			if( Time.realtimeSinceStartup >= timeLimit )
			{
				break;
			}
		}
	}

	public void destroy()
	{
		if( _players == null )
		{
			return;
		}

		SoundManager sm = SoundManager.getInstance();
		if( sm != null )
		{
			sm.resetDucking( SOUND_CATEGORY_SE_FOOT, MOVE_DIFF_DELAY_MITIGATION );
		}

		for( int i = 0; i < _players.Length; i++ )
		{
			if( _players[i] == null )
			{
				continue;
			}
			_players[i].destroy();
			_players[i] = null;
		}
		// With the array gone, playerMax reads 0, isCreated reads true, and every other method
		// returns early.
		_players = null;
	}

	public void update()
	{
		if( _players == null )
		{
			return;
		}

		int playerMax = _players.Length;

		// Bit i records that player i had checkTrophy set and was misobon before this frame's
		// updates ran.
		int misobonFlags = 0;
		for( int i = 0; i < playerMax; i++ )
		{
			if( _players[i] == null )
			{
				continue;
			}

			if( _players[i].checkTrophy && _players[i].isMisobon )
			{
				misobonFlags |= 1 << i;
			}

			// Every player's requests are handled before any player runs update, and all updates
			// finish before any postUpdate.
			_players[i].updateRequests();
		}

		for( int i = 0; i < playerMax; i++ )
		{
			if( _players[ i ] == null )
			{
				continue;
			}
			_players[i].update();
		}

		for( int i = 0; i < playerMax; i++ )
		{
			Player player = _players[i];
			if( player == null )
			{
				continue;
			}
			player.postUpdate();
		}

		// Unlocks the trophy for a player who was misobon at the start of the frame and, after it,
		// is neither misobon nor dead, still has checkTrophy, and is the only one left alive.
		// Example: with four filled slots, if the three others are dead, it unlocks. With three
		// filled slots, pMax is 3 and it does not.
		for( int i = 0; i < playerMax; i++ )
		{
			if( ( misobonFlags & ( 1 << i ) ) == 0 )
			{
				continue;
			}

			Player p = _players[i];
			if( p == null || p.isMisobon || p.isDead || (! p.checkTrophy) )
			{
				continue;
			}

			bool isWinner = true;
			for( int i2 = 0; i2 < playerMax; i2++ )
			{
				if( i2 == i )
				{
					continue;
				}

				Player p2 = _players[i2];
				if( p2 == null || p2.isDead )
				{
					continue;
				}

				isWinner = false;
				break;
			}

			if( isWinner )
			{
				int pMax = 0;
				// Counts filled slots, dead or alive, to decide whether the match had at least
				// four players.
				for( int pi = 0; pi < playerMax; pi++ )
				{
					if( _players[pi] != null )
					{
						pMax++;
					}
				}

				if( pMax >= 4 )
				{
					TrophyManager.getInstance().Unlock( TrophyManager.Trophy.MisobonWinner );
				}
			}
		}
	}

	public void startAll( RuntimeMapData.PlayerStartPointData[] startPointDatas )
	{
		if( _players == null || startPointDatas == null )
		{
			return;
		}
		
		int playerCount = _players.Length;
		for( int i = 0; i < playerCount; i++ )
		{
			if( i >= startPointDatas.Length )
			{
				break;
			}

			if( _players[i] == null )
			{
				continue;
			}
			_players[i].start( startPointDatas[i].index, startPointDatas[i].direction, 0f, false );
		}
	}

	public void resetAll( bool needResetItem = true, bool needResetEffect = true, bool needResetActionLog = false, bool needResetParticipatingGame = false )
	{
		if( _players == null )
		{
			return;
		}
		
		int playerCount = _players.Length;
		for( int i = 0; i < playerCount; i++ )
		{
			if( _players[i] == null )
			{
				continue;
			}
			_players[i].reset( needResetItem, needResetEffect, needResetActionLog, needResetParticipatingGame );
		}
	}

	public void resetRequest()
	{
		if( _players == null )
		{
			return;
		}
		
		int playerCount = _players.Length;
		for( int iPlayer = 0; iPlayer < playerCount; iPlayer++ )
		{
			Player player = _players[iPlayer];
			if( player == null )
			{
				continue;
			}
			player.resetRequest();
		}
	}

	public void pause()
	{
		if( _players == null )
		{
			return;
		}
		
		int playerCount = _players.Length;
		for( int i = 0; i < playerCount; i++ )
		{
			Player player = _players[i];
			if( player == null )
			{
				continue;
			}
			player.pause();
		}
	}
	
	public void resume()
	{
		if( _players == null )
		{
			return;
		}
		
		int playerCount = _players.Length;
		for( int i = 0; i < playerCount; i++ )
		{
			Player player = _players[i];
			if( player == null )
			{
				continue;
			}
			player.resume();
		}
	}
	
	public void command( int playerIndex, Player.Cmd cmd )
	{
		if( _players == null || !_players.isValidIndex( playerIndex ) || _players[ playerIndex ] == null )
		{
			return;
		}
		
		_players[ playerIndex ].command( cmd );
	}

	public Player getPlayer( int playerIndex )
	{
		if( _players == null || !_players.isValidIndex( playerIndex ) || _players[playerIndex] == null )
		{
			return null;
		}
		
		return _players[playerIndex];
	}

	public bool isPlayerDead( int playerIndex )
	{
		if( _players == null || !_players.isValidIndex( playerIndex ) || _players[playerIndex] == null )
		{
			return true;
		}

		return _players[playerIndex].isDead;
	}

	/// <summary>
	/// Writes from startIndex and returns how many entries it wrote. For each live, started player,
	/// it first writes the camera targets of every area containing the player, then the player's
	/// position. A player inside overlapping areas adds the targets of each area.
	/// </summary>
	public int getCameraTargets( ref Vector3[] targets, int startIndex )
	{
		if( _players == null )
		{
			return 0;
		}
		
		int writtenCount = 0;
		for( int i = 0; i < _players.Length; i++ )
		{
			Player player = _players[i];
			if( player == null )
			{
				continue;
			}
			
			int takeIndex = startIndex + writtenCount;
			if( targets.Length <= takeIndex )
			{
				// バッファが足りないので打ち切る
				return writtenCount;
			}
			
			// The buffer-full check above runs before this skip, so a full buffer ends the scan
			// even if the remaining players would be skipped.
			if ( player.isInit || player.isDead )
			{
				continue;
			}

			if( _areas != null )
			{
				for( int iArea = 0; iArea < _areas.Length; iArea++ )
				{
					RuntimeMapData.AreaData area = _areas[iArea];
					if( !player.idx.isInEqual( area.minIndex, area.maxIndex ) )
					{
						continue;
					}
					for( int iTg = 0; iTg < area.camTargets.Length; iTg++ )
					{
						targets[takeIndex] = MapUtility.indexToPos( area.camTargets[iTg] );
						writtenCount++;
						takeIndex = startIndex + writtenCount;
						if( targets.Length <= takeIndex )
						{
							// バッファが足りないので打ち切る
							return writtenCount;
						}
					}
				}
			}
			// takeIndex is known to be in range here, because it was checked before the loop and
			// after each area target was written.
			targets[takeIndex] = player.pos;
			writtenCount++;
		}
		
		return writtenCount;
	}

	public AbstractBattleUIBase.IUILink getUILink( int playerIndex )
	{
		if( _players == null || !_players.isValidIndex( playerIndex ) || _players[playerIndex] == null )
		{
			return null;
		}
		
		return _players[playerIndex];
	}

	/// <summary>
	/// Controllers bundle handed unchanged to every Player in init.
	/// </summary>
	public struct Controllers
	{
		public InstantController instantCtrl;
		public BombController bombCtrl;
		public EnemyController enemyCtrl;
		public PlayerItemDropController playerItemDropCtrl;
		public ItemController itemCtrl;
		public FireController fireCtrl;
	}

	public enum SCENE_TYPE
	{
		INVALID = 0,
		STORY,
		BATTLE,
		GRAND_PRIX,
	}
}
