/*
 * Drives the world map screen. When its init state is entered, it enables input, builds a
 * per-difficulty table of star counts from the save data, starts the map music, hands control to
 * WorldMapUI and opens the screen transition. Once the fade ends, the UI is started and the scene
 * moves to its main state, where it only watches for invitations. WorldMapUI calls back into the
 * public methods to read world info and star counts, set the difficulty, record newly visited
 * worlds and leave the map. Visiting a new world marks the system data dirty, and the system save
 * is started only on leaving, either to the previous scene or into a stage.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// ワールドマップ用シーンクラス.
/// </summary>
public class WorldMapScene : SceneBase
{
	/// <summary>
	/// 前のシーン
	/// </summary>
	private const string PREVIOUS_SCENE = "MainMenu";

	#region FSM
	/// <summary>
	/// 状態.
	/// </summary>
	private struct STATE
	{
		public const string INIT			= "init";
		public const string MAIN			= "main";
	}
	#endregion	// FSM

	/// <summary>
	/// ワールドのデータ.
	/// </summary>
	private struct DifficultyWorldData
	{
		public string	dispName;
		/// <summary>
		/// Star count per world, indexed by world ID minus one. Worlds that are not cleared, or
		/// that have no thresholds, hold 0.
		/// </summary>
		public int[]	starCounts;
	}
	#region SerializeField
	/// <summary>
	/// ワールドマップUIクラス.
	/// </summary>
	[SerializeField]
	private WorldMapUI _ui;
	#endregion // SerializeField

	/// <summary>
	/// ワールドマップのデータ.
	/// </summary>
	DifficultyWorldData[] _worldDatas;

	/// <summary>
	/// システムデータに変更があったかどうか.
	/// </summary>
	bool _systemDataChanged = false;

	/// <summary>
	/// FSM.
	/// </summary>
	private FsmSystem _fsm = new FsmSystem();

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public WorldMapScene() : base()
	{
	}

	/// <summary>
	/// メインシーンに戻る.
	/// </summary>
	public void backToMainMenu()
	{
		// システムデータに変更があった場合保存する
		if(_systemDataChanged == true)
		{
			// The flag is cleared before the save starts, so a later leave request in the same
			// scene starts no second save unless another world is visited first.
			_systemDataChanged = false;
			// セーブデータのマネージャーを取得
			SaveDataManager saveMgr = SaveDataManager.getInstance();
			saveMgr.startSystemSave();
		}

		// イベント処理できないようにする
		EventSystem eventSystem = EventSystem.current;
		// Input is switched off so no further UI events are handled while the scene is being left.
		UIUtility.setInputActive(eventSystem, false);
		
		// サウンドの停止（即停止されると違和感があるのでフェードで徐々に止める）
		SoundManager.getInstance().popBGM(false, 0.5f);
		
		// Inherited from SceneBase. _previousScene was set in entryInit, or replaced in execMain,
		// before this point.
		movePreviousScene();
	}

	/// <summary>
	/// シーン移動.
	/// </summary>
	/// <param name="worldId">ワールド番号</param>
	public void moveScene(int worldId)
	{
		GameSceneManager	gsMgr			= GameSceneManager.getInstance();
		StoryManager		storyMgr		= StoryManager.getInstance();
		MapDataManager		mapDataMgr		= MapDataManager.getInstance();
		CharacterDataManager characterDataMgr  = CharacterDataManager.getInstance();
		SaveDataManager		saveMgr			= SaveDataManager.getInstance();

		// Pending tried-world changes are saved before the stage loads, in the same way as in
		// backToMainMenu.
		if(_systemDataChanged == true)
		{
			_systemDataChanged = false;
			saveMgr.startSystemSave();
		}

		// Stock is initialised from the world ID already held in the story params, which is read
		// here before the else branch below writes the newly chosen world.
		storyMgr.initPlayerStockNum(gsMgr.param.storyParam.worldId);
		for(int i=0;i<storyMgr.playerInfos.Length;i++)
		{
			storyMgr.playerInfos[i].init();
		}

		// The story save is brought in line with the fresh run: its play params are reset and its
		// stock is copied from the value just initialised.
		saveMgr.storyData.resetStoryPlayParams();
		saveMgr.storyData.stock = storyMgr.playerStockNum;
		
		string nextSceneName = "";
		// Before any story clear, the chosen world is not written into the story params, so the
		// next scene follows whatever world and stage they already hold. After a clear, the picked
		// world starts at stage 1. Example: storyClearCount 2 and worldId 4 give storyParam
		// worldId 4 and stageId 1.
		if(saveMgr.systemData.storyClearCount <= 0)
		{
			// マップをロードする準備をする
			nextSceneName = StoryUtility.initToNext( gsMgr, storyMgr, mapDataMgr, characterDataMgr, true );
		}
		else
		{
			storyMgr.setWorldId(worldId,0);
			gsMgr.param.storyParam.worldId = (byte)worldId;
			gsMgr.param.storyParam.stageId = 1;
			// マップをロードする準備をする
			nextSceneName = StoryUtility.initToNext( gsMgr, storyMgr, mapDataMgr, characterDataMgr, true );
		}
		
		// 次のマップをロードして遷移
		gsMgr.moveScene( nextSceneName, SceneTransition.TransitionType.FADE );
	}

	/// <summary>
	/// 星の取得数.
	/// </summary>
	/// <param name="difficultyID">難易度ID</param>
	/// <param name="worldID">ワールドID</param>
	public int getStarCounts(int difficultyID, int worldID)
	{
		// Any missing or out-of-range entry yields 0, which the UI shows as no stars. Example:
		// getStarCounts(1, 2) returns _worldDatas[1].starCounts[2]. A difficulty skipped during
		// loading leaves starCounts null and returns 0.
		if(_worldDatas == null || _worldDatas.isValidIndex(difficultyID) == false)
		{ 
			return 0;
		}
		DifficultyWorldData worldData = _worldDatas[difficultyID];
		
		if(worldData.starCounts == null || worldData.starCounts.isValidIndex(worldID) == false)
		{
			return 0;
		}
		
		return worldData.starCounts[worldID];
	}

	/// <summary>
	/// 難易度データの設定.
	/// </summary>
	/// <param name="difficultyID">難易度ID</param>
	public void setDifficultyData(int difficultyID)
	{
		StoryManager storyMgr = StoryManager.getInstance();

		DifficultyDataTable.DifficultyData difficultyData = storyMgr.difficultyDatas.getDifficultyData(difficultyID);
		// An unknown ID leaves the story manager's current difficulty unchanged.
		if(difficultyData == null)
		{
			return;
		}

		// 難易度データを設定
		storyMgr.setCurrentDifficulty(difficultyData);
	}

	/// <summary>
	/// ワールド情報データの取得.
	/// </summary>
	/// <param name="worldID">ワールドID</param>
	public WorldInfoDataTable.WorldInfoData getWorldInfoData(uint worldID)
	{
		StoryManager storyMgr = StoryManager.getInstance();
		return storyMgr.getWorldInfo(worldID);
	}

	/// <summary>
	/// ワールドマップのワールド内容が変わったとき.
	/// </summary>
	/// <param name="worldID">遷移先のワールドID</param>
	public void onSelectWorldMap(int worldID)
	{
		// セーブデータのマネージャーを取得
		SaveDataManager saveMgr = SaveDataManager.getInstance();

		// 自分のワールドかチェック
		// 同じワールドだったら保存をしない
		if(saveMgr.systemData.isTriedWorld(worldID) == false)
		{
			// Only the first visit to a world changes the save data, so revisiting a world does
			// not mark the scene dirty.
			saveMgr.systemData.setTriedWorld(worldID);
			_systemDataChanged = true;
		}
	}

	/// <summary>
	/// 初期化タイミング.
	/// </summary>
	private void Awake()
	{
		// INIT has an entry step and an execute step. MAIN only executes.
		_fsm.init(new IFsmState[]
		{
			new FsmState(STATE.INIT,		new FsmState.Entry(entryInit),	new FsmState.Execute(execInit),			null),
			new FsmState(STATE.MAIN,		null,							new FsmState.Execute(execMain),			null),
		});
	}

	/// <summary>
	/// メインループ内で呼ばれる.
	/// </summary>
	protected override void mainUpdate()
	{
		base.mainUpdate();
		// The FSM is stepped from the base class's main loop, not from a Unity Update of its own.
		_fsm.execute();
	}

	protected override void mainDestroy()
	{
		base.mainDestroy();
	}

	/// <summary>
	/// 初期状態に入った時.
	/// </summary>
    private void entryInit(FsmSystem fsm )
	{
		// イベント処理できるようにする
		EventSystem eventSystem = EventSystem.current;
		// Input is re-enabled on arrival. Leaving this scene through backToMainMenu switches it
		// off again.
		UIUtility.setInputActive(eventSystem, true);

		// The star table is built before _ui.init, because the UI's init draws the clear ribbon
		// and stars through getStarCounts.
		StoryManager storyMgr = StoryManager.getInstance();

		// ワールドデータの取得
		loadDifficultyWorldData(storyMgr.difficultyDatas);

		// サウンド再生
		SoundManager.getInstance().playAsBGM( "BGM_sys_worldmap_01", 0.5f);

		// Without a UI, neither _previousScene nor the opening transition is set up.
		if(_ui == null)
		{
			return;
		}

        // ワールドのIDを保存しているGameSceneManagerを取得
        GameSceneManager gsMgr = GameSceneManager.getInstance();

        // ワールドIDの取得
        int worldID = gsMgr.param.storyParam.worldId;

		// ワールドマップのUIの初期化
		_ui.init(this, storyMgr.curDifficultyData, worldID);

		// Set here and replaced only in execMain. backToMainMenu leaves through it.
		_previousScene = PREVIOUS_SCENE;

		// execInit waits on isFade before starting the UI.
		gsMgr.open(SceneTransition.TransitionType.SAME_CLOSE, 0.5f, false);
	}

	/// <summary>
	/// 初期状態中.
	/// </summary>
	private FsmSystem.ACTION execInit(FsmSystem fsm)
	{
		// 遷移中はすぐに終了
		GameSceneManager gsMgr = GameSceneManager.getInstance();
		// While the fade is running, the UI is not started. This check repeats every frame until
		// isFade is false.
		if ( gsMgr.isFade )	return FsmSystem.ACTION.END;

		if(_ui != null)
		{
			// 始める
			_ui.begin();
		}

		// 状態遷移
		_fsm.next();
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// メイン状態中.
	/// </summary>
	private FsmSystem.ACTION execMain(FsmSystem fsm)
	{
		// isInvited and isInvitedToGP are inherited flags. An invitation makes the map leave in
		// the same way as backing out, with the target replaced by the GP main menu when the
		// second flag is set.
		if ( isInvited )
		{
			if ( isInvitedToGP )
			{
				_previousScene = "GPMainMenu";
			}

			backToMainMenu();
		}
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// 難易度ワールドデータのロード.
	/// </summary>
	/// <param name="difficultyDatas">難易度テーブル</param>
	private void loadDifficultyWorldData(DifficultyDataTable difficultyDatas)
	{
		// セーブデータのマネージャーを取得
		SaveDataManager saveMgr = SaveDataManager.getInstance();
		// ストーリーマネージャーを取得
		StoryManager storyMgr = StoryManager.getInstance();

		if(difficultyDatas != null)
		{
			// One entry is made per difficulty row. Rows with no data or no story table keep the
			// default value, with starCounts null.
			difficultyDatas.initTable();
			// 難易度データの数分の領域確保
			_worldDatas = new DifficultyWorldData[difficultyDatas.difficultyDataCount];

			// ワールドデータの取得
			for(int i = 0; i < difficultyDatas.difficultyDataCount; ++i)
			{
				// 難易度データ
				DifficultyDataTable.DifficultyData difficultyData = difficultyDatas.getDifficultyData(i);
				if(difficultyData == null)
				{
					continue;
				}

				DifficultyWorldData worldData;
				worldData.dispName = difficultyData.dispName;

				// ワールドの数が分からない
				int[] trueWorldDatas = new int[32];

				// 難易度のストーリー情報
				StoryInfoDataTable storyInfoTable = storyMgr.getStoryInfoDataTable(difficultyData.difficultyName);
				if(storyInfoTable == null)
				{
					continue;
				}

				// Each story info row is treated as one world, and its star count is stored at the
				// row index. This is the same slot getStarCounts reads as world ID minus one. Rows
				// that are missing, uncleared or without thresholds leave 0 in the fixed 32-slot
				// array.
				int storyInfoDataCount = storyInfoTable.storyInfoDataCount;
				// インデックスはワールド-1
				for(int storyInfoIndex = 0; storyInfoIndex < storyInfoDataCount; ++storyInfoIndex)
				{
					StoryInfoDataTable.StoryInfoData storyInfo = storyInfoTable.getStoryInfoData(storyInfoIndex);
					if(storyInfo == null)
					{
						continue;
					}

					// ワールドのID
					uint worldID = storyInfo.worldId;

					// クリアしているか調べる
					bool isCleared = saveMgr.systemData.isCleared(i, (int)worldID);

					// The clear and score lookups use the loop index i as the difficulty.
					if(isCleared == false)
					{
						continue;
					}

					// ★の閾値
					uint[] thresholds = storyInfo.gemThresholds;
					if(thresholds == null)
					{
						continue;
					}

					// そのワールドの最大点数
					uint score = saveMgr.systemData.getWorldScore(i, (int)worldID);
					// The saved best score for the world is turned into a star count by
					// UIUtility.getStarCount, using the row's gem thresholds.
					int  starCount = UIUtility.getStarCount(score, thresholds);

					// 星の数を格納
					trueWorldDatas[storyInfoIndex] = starCount;
				}
				// ワールドの星の数に応じて保存 
				worldData.starCounts = trueWorldDatas;
				// ワールドの情報の格納
				_worldDatas[i] = worldData;
			}
		}
	}

	/// <summary>
	/// Left empty. Invitations are acted on by polling isInvited in execMain.
	/// </summary>
	protected override void onInvitation()
	{
	}
}
