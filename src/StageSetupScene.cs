/*
 * Runs the stage setup scene through a state machine that mainUpdate advances each frame. The
 * states run init, load, main, pre-move, fade-out and move scene. INIT writes difficulty and story
 * flow to the save data and waits for saving to finish. LOAD builds the character-to-sorted-index
 * table and waits for the map thumbnail pack and character content. MAIN copies saved characters
 * into the scene parameters and opens the UI. The UI then calls backToMainMenu or moveNextScene.
 * Both act only in MAIN, disable input, write the chosen characters back to the save data and set
 * _nextSceneName. backToMainMenu jumps straight to FADE_OUT, while moveNextScene first waits in
 * PRE_MOVE_SCENE for voices. execFadeOut performs the scene change once the fade ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
//=============================================================================
/**
 * 編成シーン.
 */
//=============================================================================
public class StageSetupScene : SceneBase
{
	/// <summary>
	/// Upper bound in seconds on how long PRE_MOVE_SCENE waits for UI voices before fading out.
	/// </summary>
	private const float				VOICE_WAIT_TIME_MAX = 2.0f;

	//-------------------------------------------------------------------------
	// メンバ変数.
	[SerializeField]
	private StageSetupUI				_ui;
	
	/// <summary>
	/// Maps a CharacterID (character id plus content type) to its position in the sorted character
	/// list. It is filled in entryLoad and read by getCharacterIndex.
	/// </summary>
	private Hashtable					_characterIndices;

	private IHandle						_mapThumbnailResHdl = null;

	/// <summary>
	/// Set by backToMainMenu or moveNextScene and consumed by execFadeOut.
	/// </summary>
	private string						_nextSceneName = string.Empty;

	/// <summary>
	/// Seconds left in the voice wait. Reset in entryPreMoveScene and counted down in
	/// execPreMoveScene.
	/// </summary>
	private float						_tmpTimer;


	//-------------------------------------------------------------------------
	// 関数定義.
	public void	backToMainMenu()
	{
		// フェーズ変更でなければ抜ける.
		if( _fsm.isState( STATE.MAIN ) == false )		return;

		// ボタン連打防止のため、クリックOFFにする
		EventSystem	es	= EventSystem.current;
		// Input stays off from here on, because the scene leaves MAIN and never re-enables it.
		UIUtility.setInputActive( es, false );

		SoundManager sndMng = SoundManager.getInstance();
		sndMng.popBGM( false, 0.5f );

		GameSceneManager gsmgr = GameSceneManager.getInstance();

		SaveDataManager			saveMng		= SaveDataManager.getInstance();
		StoryManager			storyMng	= StoryManager.getInstance();

		MoveSceneParam.CharacterParam[]	charaParams	= gsmgr.param.characterParams;
		{
			SaveDataManager.StoryData.CharacterData[]	charaDatas	= saveMng.storyData.characterDatas;
			// Every save slot is overwritten. Player-controlled slots keep their character and
			// topknot, and all others are saved as INVALID_ID. charaParams must have at least as
			// many entries as charaDatas.
			for( int i = 0;i < charaDatas.Length;i++ )
			{
				CharacterDataManager.CharacterID	charaId		= CharacterDataManager.CharacterID.INVALID_ID;
				CharacterDataManager.TopKnotID		topKnotId	= CharacterDataManager.TopKnotID.INVALID_ID;
				if( charaParams[i].controlType == BattleDef.CONTROL_TYPE.PLAYER )
				{
					charaId		=  charaParams[i].characterId;
					topKnotId	=  charaParams[i].topKnotId;
				}

				charaDatas[i].characterId.set( (sbyte)charaId.contentType, charaId.characterId );
				charaDatas[i].topKnotId.set( (sbyte)topKnotId.contentType, topKnotId.topKnotId );
			}
		
			saveMng.storyData.setStoryFlowId( storyMng.worldId, storyMng.storyFlowId );

			saveMng.startStorySave();
		}

		// GPMainMenu replaces MainMenu when isInvitedToGP is set. Setting FADE_OUT directly skips
		// the voice wait used by moveNextScene.
		_nextSceneName = "MainMenu";
		if(isInvitedToGP)
			_nextSceneName = "GPMainMenu";
		_fsm.setState( STATE.FADE_OUT );
	}
	
	public void	moveNextScene( int controlPlayerCount )
	{
		// フェーズ変更でなければ抜ける.
		if( _fsm.isState( STATE.MAIN ) == false )		return;

		// ボタン連打防止のため、クリックOFFにする
		EventSystem	es	= EventSystem.current;
		UIUtility.setInputActive( es, false );

		GameSceneManager			gsmgr			= GameSceneManager.getInstance();
		SaveDataManager				saveMng			= SaveDataManager.getInstance();

		SaveDataManager.StoryData	saveData		= saveMng.storyData;

		int	selectCharacterCount = 0;
		MoveSceneParam.CharacterParam[]			charaParams	= gsmgr.param.characterParams;
		{
			SaveDataManager.StoryData.CharacterData[]	charaDatas	= saveData.characterDatas;
			// At most the first two slots are written. For example, with controlPlayerCount 2,
			// slot 0 PLAYER and slot 1 NONE, slot 1 is saved as INVALID_ID and
			// selectCharacterCount ends at 1.
			for( int i = 0;i < controlPlayerCount&&i < 2 ;i++ )
			{
				CharacterDataManager.CharacterID	charaId		= CharacterDataManager.CharacterID.INVALID_ID;
				CharacterDataManager.TopKnotID		topKnotId	= CharacterDataManager.TopKnotID.INVALID_ID;
				if( charaParams[i].controlType == BattleDef.CONTROL_TYPE.PLAYER )
				{
					charaId		=  charaParams[i].characterId;
					topKnotId	=  charaParams[i].topKnotId;
					selectCharacterCount++;
				}

				charaDatas[i].characterId.set( (sbyte)charaId.contentType, charaId.characterId );
				charaDatas[i].topKnotId.set( (sbyte)topKnotId.contentType, topKnotId.topKnotId );
			}
		}
		
		// 2人目がキャラを選択していない場合は前回で倒した敵も復活させている
		if( charaParams[1].controlType != BattleDef.CONTROL_TYPE.PLAYER && !saveData.getCharacterAlive(0) )
		{
			// This reads charaParams[1] whatever controlPlayerCount is. It marks character 0 alive
			// when the second slot is not a player and character 0 is saved as not alive.
			saveData.setCharacterAlive( 0, true );
		}

		// playerCount becomes the number of player-controlled slots among those written, and NPCs
		// are cleared.
		gsmgr.param.playerCount		= selectCharacterCount;
		gsmgr.param.npcCount		= 0;

		// StoryUtility.initToNext supplies the scene to open next. The save is started after it,
		// so anything it writes to the story data is included.
		_nextSceneName	= StoryUtility.initToNext( gsmgr, StoryManager.getInstance(), MapDataManager.getInstance(), CharacterDataManager.getInstance(), false );

		saveMng.startStorySave();

		_fsm.setState( STATE.PRE_MOVE_SCENE );
	}

	public int	getCharacterIndex( CharacterDataManager.CharacterID characterID )
	{
		// Returns -1 before entryLoad has built the table, when the id is absent, or when the
		// stored value is not an int.
		if( _characterIndices == null )
		{
			return	-1;
		}
		if( !_characterIndices.Contains( characterID ) )
		{
			return	-1;
		}
		object	ret = _characterIndices[characterID];
		if( !(ret is int) )
		{
			return	-1;
		}
		return	(int)ret;
	}

	//=========================================================================
	// PROTECTED
	//=========================================================================
	protected override void	mainStart()
	{
		EventSystem	es	= EventSystem.current;
		// Input is disabled at start and re-enabled only at the end of entryMain, once the UI is
		// initialised.
		UIUtility.setInputActive( es, false );
	}

	protected override void	mainDestroy()
	{
		base.mainDestroy();

		// マップのサムネイルアセットのアンロード
		ResourceManager	r	= ResourceManager.getInstance();
		if( r != null )
		{
			if( _mapThumbnailResHdl != null )
			{
				// The handle is cleared after unloading, so a later call will not unload it twice.
				r.unload( _mapThumbnailResHdl );
				_mapThumbnailResHdl = null;
			}
		}
	}
	
	//-------------------------------------------------------------------------
	protected override void	mainUpdate()
	{
		base.mainUpdate();

		// Runs the current state's exec hook once per frame. The whole flow depends on this.
		_fsm.execute();
	}

	//=========================================================================
	// PRIVATE
    //=========================================================================
	private	struct STATE
	{   // 変数名はそのままUnity側のステートの名前になるので変更禁止.
		public const string INIT			= "init";	// 初期化.
		public const string LOAD			= "load";	// 読み込み.
		public const string MAIN			= "main";	// メイン.
		public const string PRE_MOVE_SCENE	= "preMoveScene";	// 遷移前.
		public const string FADE_OUT		= "fadeOut";	// フェードアウト.
		public const string MOVE_SCENE		= "moveScene";	// シーン遷移.

	}
    //--------------------------------------------------------------------
    private FsmSystem		_fsm			= new FsmSystem();

	//-------------------------------------------------------------------------
    //.Awakeはシーンで使うマネージャーの生成より前に呼ばれる.
    private void	Awake()
	{
		// Only INIT, LOAD and PRE_MOVE_SCENE move on by themselves, using fsm.next(). MAIN waits
		// for a UI call or an invitation, and MOVE_SCENE has no hooks.
		_fsm.init
		(
			new IFsmState[]
			{
				new FsmState( STATE.INIT,			entryInit,		execInit,		null ),
				new FsmState( STATE.LOAD,			entryLoad,		execLoad,		null ),
				new FsmState( STATE.MAIN,			entryMain,		execMain,		null ),
				new FsmState( STATE.PRE_MOVE_SCENE,	entryPreMoveScene,	execPreMoveScene,		null ),
				new FsmState( STATE.FADE_OUT,		entryFadeOut,	execFadeOut,	null ),
				new FsmState( STATE.MOVE_SCENE,		null,			null , null ),
			}
		);

	}

    //-------------------------------------------------------------------------
    private	void	entryInit( FsmSystem fsm )
	{
		GameSceneManager			gsmgr		= GameSceneManager.getInstance();

		string prevScene = gsmgr.prevSceneName;

		// Coming back from StoryBattle or SaveDataSelect leaves the saved difficulty and story
		// flow as they are. Any other previous scene overwrites them with the StoryManager's
		// current values and starts a save.
		if( prevScene != "StoryBattle" && prevScene != "SaveDataSelect" )
		{
			SaveDataManager				saveMng		= SaveDataManager.getInstance();
			StoryManager				storyMng	= StoryManager.getInstance();

			saveMng.storyData.difficulty = (int)storyMng.curDifficultyData.id;

			saveMng.storyData.setStoryFlowId( storyMng.worldId, storyMng.storyFlowId );

			saveMng.startStorySave();
		}
	}

    //-------------------------------------------------------------------------
    private FsmSystem.ACTION	execInit( FsmSystem fsm )
	{
		SaveDataManager				saveMng		= SaveDataManager.getInstance();

		// Stays in INIT until the save manager stops working, so LOAD does not begin while a save
		// is in progress.
		if( saveMng.isWorking == true )
		{
			return FsmSystem.ACTION.END;
		}

		fsm.next();

		return FsmSystem.ACTION.CONTINUE;
	}

    //-------------------------------------------------------------------------
    private void	entryLoad( FsmSystem fsm )
	{
		ResourceManager				resMng	= ResourceManager.getInstance();

		//キャラのIdを整理しておく
		CharacterDataManager characterDataManager = CharacterDataManager.getInstance();

		int totalCharaCount = characterDataManager.getTotalCharacterCount();
		// Characters whose sorted info is null are skipped, so their indices are left out and
		// those ids look up as -1.
		_characterIndices = new Hashtable( totalCharaCount );
		CharacterInfoDataTable.CharacterInfoData	charaInfo = null;

		for( int i = 0;i < totalCharaCount;i++ )
		{
			charaInfo = characterDataManager.getCharacterInfoFromSorted( i );
			if( charaInfo == null )
			{
				continue;
			}
			
			CharacterDataManager.CharacterID character = new CharacterDataManager.CharacterID();

			character.characterId	= charaInfo.charId;

			character.contentType	= charaInfo.contentType;
			// Hashtable.Add throws on a duplicate key, so two sorted entries with the same id and
			// content type would fail here.
			_characterIndices.Add( character, i );
		}
		_mapThumbnailResHdl = resMng.load( "map/map_thumbnail_pack_01" );
	}

    //-------------------------------------------------------------------------
    private FsmSystem.ACTION	execLoad( FsmSystem fsm )
    {
		ResourceManager				resMng	= ResourceManager.getInstance();
		ContentManager				cont	= ContentManager.getInstance();
		// Waits for the thumbnail pack to finish and for the content manager to stop loading
		// characters before entering MAIN.
		if( resMng.isLoaded( _mapThumbnailResHdl ) == false || cont.isLoadingCharacter )
		{
			return FsmSystem.ACTION.END;
		}

		fsm.next();

		return FsmSystem.ACTION.CONTINUE;
	}

    //-------------------------------------------------------------------------
    private void	entryMain( FsmSystem fsm )
	{
		GameSceneManager			gsmgr		= GameSceneManager.getInstance();

		MapDataManager				mapMng		= MapDataManager.getInstance();

		SaveDataManager				saveMng		= SaveDataManager.getInstance();

		ResourceManager				resMng		= ResourceManager.getInstance();

		StoryManager				storyMng	= StoryManager.getInstance();

		InputAdapter				input		= InputAdapter.getInstance();


		// サウンドの切り替え
		SoundManager soundManager = SoundManager.getInstance();
		float soundVolume = 0.5f;
		soundManager.playAsBGM( "BGM_sys_worldmap_01", soundVolume );

		SaveDataManager.StoryData.CharacterData[]	charaDatas			= saveMng.storyData.characterDatas;
		MoveSceneParam.CharacterParam[]				charaParams			= gsmgr.param.characterParams;
		int											unUseCharacterIndex	= 0;
		{
			// 必要人数分をまず移動.
			gsmgr.param.playerCount		= 0;
			gsmgr.param.npcCount		= 0;
			// Walks the save slots in order. Slots with an INVALID_ID character are cleared and
			// not counted. Valid slots copy their character and topknot and add one to
			// playerCount.
			for( ;unUseCharacterIndex < saveMng.storyData.characterDatas.Length;unUseCharacterIndex++ )
			{
				SaveDataManager.StoryData.CharacterData.CharacterID		charaId	= charaDatas[unUseCharacterIndex].characterId;
				if( CharacterDataManager.CharacterID.INVALID_ID == charaId )
				{
					charaParams[unUseCharacterIndex].controlType	= BattleDef.CONTROL_TYPE.NONE;
					charaParams[unUseCharacterIndex].characterId	= CharacterDataManager.CharacterID.INVALID_ID;
					charaParams[unUseCharacterIndex].topKnotId		= CharacterDataManager.TopKnotID.INVALID_ID;
					charaParams[unUseCharacterIndex].statusId		= 0;
					continue;
				}

				// Slot 0 is never demoted. Another slot marked PLAYER becomes NONE when its
				// controller is not connected, but it still keeps its character and counts toward
				// playerCount.
				if( unUseCharacterIndex != 0 )
				{
					if( charaParams[unUseCharacterIndex].controlType == BattleDef.CONTROL_TYPE.PLAYER )
					{
						// 接続しているか判定
						if(!input.isConnected(unUseCharacterIndex))
						{
							// 強制的にNPCに
							charaParams[unUseCharacterIndex].controlType = BattleDef.CONTROL_TYPE.NONE;
						}
					}
				}

				charaParams[unUseCharacterIndex].characterId.set( charaDatas[unUseCharacterIndex].characterId );
				charaParams[unUseCharacterIndex].topKnotId.set( charaDatas[unUseCharacterIndex].topKnotId );
				charaParams[unUseCharacterIndex].statusId		= 0;

				gsmgr.param.playerCount++;
			}

			// 残りは未使用にする.
			for( ;unUseCharacterIndex < charaParams.Length;unUseCharacterIndex++ )
			{
				// The index continues from the first loop, so only parameters beyond the save
				// slots are reset. With 2 save slots and 4 parameters, slots 2 and 3 are cleared
				// here.
				charaParams[unUseCharacterIndex].controlType	= BattleDef.CONTROL_TYPE.NONE;
				charaParams[unUseCharacterIndex].characterId	= CharacterDataManager.CharacterID.INVALID_ID;
				charaParams[unUseCharacterIndex].topKnotId		= CharacterDataManager.TopKnotID.INVALID_ID;
				charaParams[unUseCharacterIndex].statusId		= 0;
			}
		}

		WorldInfoDataTable.WorldInfoData	worldData = storyMng.getWorldInfo( gsmgr.param.storyParam.worldId );

		if( _ui != null )
		{
			// サムネイル
			Sprite	sprite	= resMng.getAsset< Sprite >( _mapThumbnailResHdl, worldData.worldImageFile );

			StoryMapInfoDataTable.StoryMapInfoData	stageData	= null;
			{
				MapDataManager.StoryMapID	mapId	= new MapDataManager.StoryMapID();

				mapId.worldId	= gsmgr.param.storyParam.worldId;
				mapId.stageId	= gsmgr.param.storyParam.stageId;

				stageData	= mapMng.getStoryMapInfo( mapId );
			}

			// The UI receives this scene, so its buttons can call backToMainMenu or moveNextScene
			// later.
			_ui.init( this, stageData, sprite );
		}

		gsmgr.open( SceneTransition.TransitionType.SAME_CLOSE, 0.5f, false );

		// ボタン連打防止のため、クリックONにする
		EventSystem	es	= EventSystem.current;
		// Input is turned on only after the UI is initialised and the transition has started
		// opening.
		UIUtility.setInputActive( es, true );
	}

    //-------------------------------------------------------------------------
    private FsmSystem.ACTION	execMain( FsmSystem fsm )
	{
		// When an invitation arrives, the scene returns to the main menu. backToMainMenu leaves
		// MAIN, so this runs only once.
		if( isInvited )
		{
			backToMainMenu();
		}
		return	FsmSystem.ACTION.END;
	}

    //-------------------------------------------------------------------------
    private void	entryPreMoveScene( FsmSystem fsm )
	{
		// Each entry into PRE_MOVE_SCENE restarts the full two-second allowance.
		_tmpTimer = VOICE_WAIT_TIME_MAX;
	}

    //-------------------------------------------------------------------------
    private FsmSystem.ACTION	execPreMoveScene( FsmSystem fsm )
	{
		// The wait ends when time runs out, no UI exists, or no voice is playing. For example, at
		// 60 fps with voices still playing, about 120 frames pass before fsm.next().
		if(_tmpTimer > 0.0f && _ui != null && _ui.isPlayingVoices() )
		{
			_tmpTimer -= Time.deltaTime;

			return	FsmSystem.ACTION.END;
		}

		fsm.next();

		return	FsmSystem.ACTION.CONTINUE;
    }
	//-------------------------------------------------------------------------
    private void	entryFadeOut( FsmSystem fsm )
	{
		if( _ui != null)
		{
		  _ui.voiceFadeOut();
		}
		// Voices fade out and the screen starts closing with a 0.5 second fade. execFadeOut polls
		// isFade until this finishes.
		GameSceneManager.getInstance().close( SceneTransition.TransitionType.FADE, 0.5f, false );
	}

    //-------------------------------------------------------------------------
    private FsmSystem.ACTION	execFadeOut( FsmSystem fsm )
	{
		GameSceneManager			gsmgr		= GameSceneManager.getInstance();

        if ( gsmgr.isFade ) {
            return FsmSystem.ACTION.END;
		}
		if( _ui != null)
		{
		  _ui.onMoveScene();
		}
		// The scene move starts with _nextSceneName after onMoveScene, and fsm.next() leaves this
		// state so the move is requested only once.
		gsmgr.moveScene( _nextSceneName, SceneTransition.TransitionType.FADE );
        fsm.next();

        return FsmSystem.ACTION.END;
	}
	protected override void onInvitation()
	{
	}
}
