/*
 * Runs the world result screen as a chain of states driven from mainUpdate. Loading pulls in two
 * resource packs with input turned off. When loading ends, exitLoad totals item counts across all
 * players, turns stocks, items and a no-continue bonus into gems, and checks for a new record. It
 * then saves gems, the world score and story progress, works out the next scene, and hands the
 * figures to the UI. The display states reveal each result line, each moving on after a timed
 * wait. A submit from a polled player jumps to idle, and there the next press, or a pending
 * invitation, changes scene.
 */
using UnityEngine;
using System;

public class WorldResultScene : SceneBase {
	private const string STORY_MAP_DATA_ASSET_NAME_PREFIX = "StoryMapDataTable_";

	#region 定数
	/// <summary>
	/// Names double as state machine keys; Awake registers the states in the order the results are
	/// shown, and the display states move on with fsm.next().
	/// </summary>
	private struct STATE {
		public const string LOAD = "load";												//	ロード
		public const string POST_LOAD = "postLoad";								//	ロード＆Open後の待機
		public const string DISP_REMAINING = "dispRemaining";			//	残基表示
		public const string DISP_COUNTITEM = "dispCountitem";			//	カウントアイテム表示
		public const string DISP_SPECIALITEM = "dispSpecialItem";		//	スペシャルアイテム表示
		public const string DISP_NOCONTINUE = "dispNoContinue";		//	コンティニュー回数表示
		public const string DISP_TOTALGEM = "dispTotalGem";				//	所有ジェム数表示
		public const string DISP_EVALUATION = "dispEvaluation";		//	評価表示
		public const string ADD_GEM = "addGem";										//	所有ジェム数加算
		public const string IDLE = "idle";												//	待機
	}
	#endregion //定数

	///////////////////////////////////////////////////////////////////////////
	// プロパティ
	///////////////////////////////////////////////////////////////////////////
	public uint beforeGems { get { return _beforeGems; } }	//	Geme加算前
	/// <summary>
	/// Read-only views of the figures computed in exitLoad; _ui.init receives this scene, which
	/// gives the UI access to them.
	/// </summary>
	public uint afterGems { get { return _afterGems; } }		//	Geme加算後

	public uint stockTotalScore{ get { return _stockTotalScore; } }					//	残機数によるGem総数
	public uint countedItemTotalScore { get { return _countedItemTotalScore;} }				//	カウントアイテム数によるGem総数
	public uint specialItemTotalScore { get { return _specialItemTotalScore; } }		//	スペシャルアイテム数によるGem総数
	public uint noContinueScore { get { return _noContinueScore; } }				//	コンティニュー回数によるGem総数
	public uint stockBaseScore { get { return _stockBaseScore; } }		//	残機数によるGem基礎点
	public uint stockCnt { get { return _stockCnt; } }								//	残機数
	public uint countedItemBaseScore { get { return _countedItemBaseScore; } }	//	カウントアイテム数によるGem基礎点
	public uint fireUpItemCnt { get { return _fireUpItemCnt; } }					//	ファイアアップアイテムのカウント数
	public uint bombUpItemCnt { get { return _bombUpItemCnt; } }					//	ボムアップアイテムのカウント数
	public uint speedUpItemCnt { get { return _speedUpItemCnt; } }				//	スピードアップアイテムのカウント数
	public uint specialItemBaseScore { get { return _specialItemBaseScore; } }		//	スペシャルアイテム数によるGem基礎点
	public uint gloveItemCnt { get { return _gloveItemCnt; } }		//	パワーグローブアイテムのカウント数
	public uint punchItemCnt { get { return _punchItemCnt; } }				//	パンチアイテムのカウント数
	public uint kickItemCnt { get { return _kickItemCnt; } }					//	キックアイテムのカウント数
	public uint fullfireItemCnt { get { return _fullfireItemCnt; } }			//	フルファイアアイテムのカウント数
	public uint penetrationItemCnt { get { return _penetrationItemCnt; } }	//	貫通アイテムのカウント数
	public uint elasticityItemCnt { get { return _elasticityItemCnt; } }		//	弾性アイテムのカウント数

	///////////////////////////////////////////////////////////////////////////
	// メンバ変数
	///////////////////////////////////////////////////////////////////////////
	[SerializeField]
	private WorldResultUI _ui;									//	UI

	/// <summary>
	/// Set in entryLoad and unloaded in mainDestroy; _defResHdl is also passed to
	/// StoryUtility.releaseReward.
	/// </summary>
	private IHandle _comResHdl = null;													//	共有リソースハンドル
	private IHandle _defResHdl = null;													//	デファインリソースハンドル

	/// <summary>
	/// Countdown in seconds for the current display state. It is set from WorldResultDefData in
	/// each entry and reduced by execWaitSubmitButton, and at or below zero the state advances.
	/// </summary>
	private float _waitTime;
	/// <summary>
	/// Chosen by StoryUtility.initToNext in exitLoad and used by execIdle when a player presses
	/// submit.
	/// </summary>
	private string _nextSceneName = string.Empty;

	private uint _beforeGems = 0;							//	Gems加算前
	private uint _afterGems = 0;							//	Gems加算後

	//	評価項目Gemの総数
	private uint _stockTotalScore = 0;					//	残基数による加算Gem総数
	private uint _countedItemTotalScore = 0;		//	カウントアイテム数による加算Gem総数
	private uint _specialItemTotalScore = 0;		//	スペシャルアイテム数による加算Gem総数
	private uint _noContinueScore = 0;					//	コンティニュー回数による加算Gem総数

	//	Gem基礎点
	private uint _stockBaseScore = 0;				//	残機によるGem基礎点
	private uint _stockCnt = 0;							//	残機のカウント

	private uint _countedItemBaseScore = 0;		//	カウントアイテムによるGem基礎点

	//	アイテムのカウント
	private uint _fireUpItemCnt = 0;					//	ファイアアップアイテムのカウント数
	private uint _bombUpItemCnt = 0;					//	ボムアップアイテムのカウント数
	private uint _speedUpItemCnt = 0;					//	スピードアップアイテムのカウント数

	private uint _specialItemBaseScore = 0;		//	スペシャルスペシャルアイテムによるGem基礎点
	private uint _gloveItemCnt = 0;					//	パワーグローブアイテムのカウント数
	private uint _punchItemCnt = 0;					//	パンチアイテムのカウント数
	private uint _kickItemCnt = 0;					//	キックアイテムのカウント数
	private uint _fullfireItemCnt = 0;				//	フルファイア数アイテムのカウント数
	private uint _penetrationItemCnt = 0;		//	貫通アイテムのカウント数
	private uint _elasticityItemCnt = 0;			//	弾性アイテムのカウント数

	//	ステートマシン
	private FsmSystem _fsm = new FsmSystem();


	/// <summary>
	/// Each handle is unloaded only when it is set and is nulled afterwards, so a repeated call
	/// does not unload it twice.
	/// </summary>
	protected override void mainDestroy() {
		//	リソースの破棄
		ResourceManager resMgr =
			SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if (resMgr != null) {
			if (_comResHdl != null) {
				resMgr.unload(_comResHdl);
				_comResHdl = null;
			}
			if (_defResHdl != null) {
				resMgr.unload(_defResHdl);
				_defResHdl = null;
			}
		}

		//	BGMの停止
		SoundManager sound =
			SingletonBaseWithGameObject<SoundManager>.getInstance();
		if (sound != null) {
			sound.popBGM(false, 0.5f);
		}

		base.mainDestroy();
	}

	protected override void mainUpdate() {
		base.mainUpdate();

		//	ステートの更新処理
		_fsm.execute();
	}

	/// <summary>
	/// Every display state shares execWaitSubmitButton, so they differ only in their entry work;
	/// only LOAD and DISP_EVALUATION have Exit handlers.
	/// </summary>
	void Awake() {
		//	ステートの生成
		_fsm.init(
			new FsmState(STATE.LOAD,										//	ステート名
				new FsmState.Entry(entryLoad),					//	Entry
				new FsmState.Execute(execLoad),					//	Execute
				new FsmState.Exit(exitLoad)							//	Exit
			),
			//	ロード＆Open後の待機
			new FsmState(STATE.POST_LOAD,								//	ステート名
				new FsmState.Entry(entryPostLoad),			//	Entry
				new FsmState.Execute(execWaitSubmitButton),	//	Execute
				null															//	Exit
			),
			//	残機表示
			new FsmState(STATE.DISP_REMAINING,					//	ステート名
				new FsmState.Entry(entryDispRemaining),		//	Entry
				new FsmState.Execute(execWaitSubmitButton),//	Execute
				null															//	Exit
			),
			//	カウントアイテム表示
			new FsmState(STATE.DISP_COUNTITEM,					//	ステート名
				new FsmState.Entry(entryDispCountItem),		//	Entry
				new FsmState.Execute(execWaitSubmitButton),//	Execute
				null															//	Exit
			),
			//	スペシャルアイテム表示
			new FsmState(STATE.DISP_SPECIALITEM,				//	ステート名
				new FsmState.Entry(entryDispSpecialItem),	//	Entry
				new FsmState.Execute(execWaitSubmitButton),//	Execute
				null															//	Exit
			),
			//	コンティニュー回数表示
			new FsmState(STATE.DISP_NOCONTINUE,					//	ステート名
				new FsmState.Entry(entryDispNoContinue),	//	Entry
				new FsmState.Execute(execWaitSubmitButton),//	Execute
				null															//	Exit
			),
			//	所有Gem数表示
			new FsmState(STATE.DISP_TOTALGEM,						//	ステート名
				new FsmState.Entry(entryDispTotalGem),		//	Entry
				new FsmState.Execute(execWaitSubmitButton),//	Execute
				null															//	Exit
			),
			//	評価表示
			new FsmState(STATE.DISP_EVALUATION,					//	ステート名
				new FsmState.Entry(entryDispEvaluation),	//	Entry
				new FsmState.Execute(execWaitSubmitButton),//	Execute
				new FsmState.Exit(exitDispEvaluation)			//	Exit
			),
			//	Gem数加算表示
			new FsmState(STATE.ADD_GEM,									//	ステート名
				new FsmState.Entry(entryAddGem),						//	Entry
				new FsmState.Execute(execWaitSubmitButton),	//	Execute
				null																//	Exit
			),
			//	待機
			new FsmState(STATE.IDLE,											//	ステート名
				new FsmState.Entry(entryIdle),							//	Entry
				new FsmState.Execute(execIdle),							//	Execute
				null																//	Exit
			)
		);
	}


	//	Load状態の生成
	private void entryLoad(FsmSystem fsm) {

		// Both packs are requested once here and polled by execLoad; input is turned off as
		// loading starts.
		ResourceManager resMgr =
			SingletonBaseWithGameObject<ResourceManager>.getInstance();
		//	ロードは先頭の一度だけで良い
		_comResHdl = resMgr.load("common_pack");
		_defResHdl = resMgr.load("define/define_pack");

		//	入力を無効にする
		UnityEngine.EventSystems.EventSystem eventSystem =
			UnityEngine.EventSystems.EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);
	}

	//	Load状態の実行
	private FsmSystem.ACTION execLoad(FsmSystem fsm) {

		// Polls both handles every frame and calls fsm.next() only once both report loaded; the
		// result work itself is done in exitLoad, the Exit handler of LOAD.
		ResourceManager resMgr =
			SingletonBaseWithGameObject<ResourceManager>.getInstance();
		//	ロードが完了していない場合はまだウェイト
		if (resMgr.isLoaded(_comResHdl) == false ||
			resMgr.isLoaded(_defResHdl) == false) {
			return FsmSystem.ACTION.END;
		}

		//	ロードが完了したので次の状態に遷移
		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}


	//	Load状態の開放
	private void exitLoad(FsmSystem fsm) {
		//	BGMの再生
		SingletonBaseWithGameObject<SoundManager>.getInstance().playAsBGM("BGM_sys_result_world_01", 0.5f);

		// All result figures are computed here. If worldData or _ui is missing, it returns before
		// any gems or save data change and before gsm.open is reached.
		ResourceManager resMgr =
			SingletonBaseWithGameObject<ResourceManager>.getInstance();
		GameSceneManager gsm =
			SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		SaveDataManager saveManager =
			SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		StoryManager storyMgr = SingletonBase<StoryManager>.getInstance();
		MapDataManager mapDataMgr = SingletonBase<MapDataManager>.getInstance();
		CharacterDataManager charDataMgr = SingletonBase<CharacterDataManager>.getInstance();
		WorldInfoDataTable.WorldInfoData worldData = storyMgr.getWorldInfo(gsm.param.storyParam.worldId);
		if (worldData == null) {
			return;
		}

		//	UIが紐付いていない場合は処理しない
		if (_ui == null) {
			return;
		}

		//	所有Gemを格納
		_beforeGems = saveManager.systemData.getGems();

		// The story info for worldIdKey supplies the base gem values. Without it every score stays
		// zero, but gems, the world score and progress are still written.
		uint worldIdKey = worldData.worldIdKey;
		StoryInfoDataTable.StoryInfoData storyInfo = storyMgr.getStoryInfoData(worldIdKey);
		if (storyInfo != null) {
			//	所持アイテム数の集計
			StoryManager.PlayerInfo[] playerInfos = storyMgr.playerInfos;
			if (playerInfos != null) {
				// Counts are summed over every player that has item data, so two fire-up items for
				// one player and one for another give _fireUpItemCnt = 3.
				for (int i = 0; i < playerInfos.Length; i++) {
					PlayerItemBase playerItem = playerInfos[i].playerItem;
					if (playerItem == null) {
						continue;
					}

					//	カウントアイテム
					_fireUpItemCnt += (uint)playerItem.getItemCount(ItemTypedef.TYPE.FIRE_UP);
					_bombUpItemCnt += (uint)playerItem.getItemCount(ItemTypedef.TYPE.BOMB_UP);
					_speedUpItemCnt += (uint)playerItem.getItemCount(ItemTypedef.TYPE.SPEED_UP);

					//	スペシャルアイテム
					_gloveItemCnt       += (uint)playerItem.getItemCount(ItemTypedef.TYPE.POWER_GLOVE);
					_punchItemCnt       += (uint)playerItem.getItemCount(ItemTypedef.TYPE.PUNCH);
					_kickItemCnt        += (uint)playerItem.getItemCount(ItemTypedef.TYPE.KICK);
					_fullfireItemCnt    += (uint)playerItem.getItemCount(ItemTypedef.TYPE.FIRE_FULL);
					_penetrationItemCnt += (uint)playerItem.getItemCount(ItemTypedef.TYPE.PENETRATION);
					_elasticityItemCnt  += (uint)playerItem.getItemCount(ItemTypedef.TYPE.ELASTICITY);
				}
			}

			UInt32 countItemSumCnt = _fireUpItemCnt + _bombUpItemCnt + _speedUpItemCnt;
			UInt32 specialItemSumCnt = _gloveItemCnt + _punchItemCnt + _kickItemCnt + _fullfireItemCnt + _penetrationItemCnt + _elasticityItemCnt;

			//	残機によるGemを算出
			_stockBaseScore = storyInfo.stockBaseGem;
			_stockCnt = storyMgr.playerStockNum;
			// Each total is a base gem value times a count. For example, a stock base of 10 with 3
			// stocks gives 30, and a count-item base of 5 with 3 + 1 + 2 items gives 30.
			_stockTotalScore = _stockBaseScore * _stockCnt;

			//	カウントアイテムGemを算出
			_countedItemBaseScore = storyInfo.countItemBaseGem;
			_countedItemTotalScore = _countedItemBaseScore * countItemSumCnt;

			//	スペシャルアイテム獲得Gemを算出
			_specialItemBaseScore = storyInfo.specialItemBaseGem;
			_specialItemTotalScore = _specialItemBaseScore * specialItemSumCnt;

			//	コンティニュー回数による追加Gemを算出
			if( saveManager.storyData.isNoContinuePlay() == true ) {					//	コンティニューを１度も使っていない
				_noContinueScore = storyInfo.noContinueGem;
			} else if (_ui != null) {
				_ui.hideNoContinueLine();
			}
		}

		//	評価項目Gemの総数
		UInt32 assessGems = _stockTotalScore + _countedItemTotalScore + _specialItemTotalScore + _noContinueScore;

		DifficultyDataTable.DifficultyData difficultyData = storyMgr.curDifficultyData;
		// Without difficulty data it returns after the tally but before anything is added or
		// saved.
		if (difficultyData == null) {
			return;
		}

		//	NewRecordリボン表示判定
		int difficultyId = (int)difficultyData.id;
		int worldId = (int)worldIdKey;
		// The stored world score has to be read before setWorldScore below replaces it with
		// assessGems; otherwise the comparison would be against the new value.
		bool bNewRecord = isNewRecord(difficultyId, worldId, saveManager.systemData.getWorldScore(difficultyId, worldId), assessGems);

		saveManager.systemData.addGems(assessGems);	//＜＜＜＜リザルトの演出が始まったらGem増やしてOKです
		// _beforeGems was read before addGems and _afterGems after it, giving the before and after
		// totals that the properties expose.
		_afterGems = saveManager.systemData.getGems();

		//	ワールドのスコアを保存する
		saveManager.systemData.setWorldScore(difficultyId, worldId, assessGems);

		//	ストーリーのプレイ情報をリセットする
		saveManager.storyData.resetStoryPlayParams();

		// The returned scene name is kept for execIdle, which moves there on submit.
		_nextSceneName = StoryUtility.initToNext(
				gsm,
				storyMgr,
				mapDataMgr,
				charDataMgr,
				true
			);

		// Runs after initToNext, so the flow ID saved is whatever storyMgr holds once that call
		// returns.
		saveManager.storyData.setStoryFlowId(storyMgr.worldId, storyMgr.storyFlowId);

		StoryUtility.releaseReward(gsm, storyMgr, charDataMgr, saveManager, resMgr, _defResHdl);
		//横スクロール・マベスト初回クリア時にVSドラゴン出現条件を満たす
		if (storyMgr.worldId == 6) {
			// The count is raised only from 0 to 1, so repeat clears leave it unchanged.
			if (saveManager.systemData.storyClearCount == 0) {
				saveManager.systemData.storyClearCount++;
			}
		}

		//	データの保存を開始する
		saveManager.startSaveAll();

		//	UI側へパラメータを伝える
		string wName = worldData.worldName;
		// All save writes above come before startSaveAll, and the UI is initialised before the
		// scene is opened.
		_ui.init(this,	wName, worldIdKey, bNewRecord, difficultyData.dispName);

		//	Open状態へ移行
		gsm.open(SceneTransition.TransitionType.SAME_CLOSE, 0.5f, false);
	}


	//	PostLoad状態の生成
	private void entryPostLoad(FsmSystem fsm) {
		//	ワールドクリアのトロフィー判定
		GameSceneManager gsm =
			SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		StoryManager storyMgr = SingletonBase<StoryManager>.getInstance();
		WorldInfoDataTable.WorldInfoData worldInfo = storyMgr.getWorldInfo(gsm.param.storyParam.worldId);
		TrophyManager trophyMan =
			SingletonBaseWithGameObject<TrophyManager>.getInstance();
		// The trophy check looks up the world from the scene parameters, the same lookup exitLoad
		// performs.
		trophyMan.FuncWorldClear(worldInfo.worldIdKey);

		WorldResultDefData wrDefine = SingletonBase<DefineManager>.getInstance().worldResultDef;
		// Each entry below follows this pattern: start the UI step, then take its wait from
		// worldResultDef. When that data is null, _waitTime is left as it was.
		if (wrDefine == null) {
			return;
		}
		//	ウェイト時間を取得する
		_waitTime = wrDefine.postLoadInterval;
	}


	//	残機表示状態の生成
	private void entryDispRemaining(FsmSystem fsm) {
		if (_ui == null) {
			return;
		}

		//	残機数を表示する
		_ui.countRemaining();

		WorldResultDefData wrDefine = SingletonBase<DefineManager>.getInstance().worldResultDef;
		if (wrDefine == null) {
			return;
		}
		//	ウェイト時間を取得する
		_waitTime = wrDefine.postRemainingInterval;
	}


	//	カウントアイテム表示状態の生成
	private void entryDispCountItem(FsmSystem fsm) {
		if (_ui == null) {
			return;
		}

		//	カウントアイテムが取得されていない場合、カウント状態は経由しないことに
		if (_countedItemTotalScore == 0) {
			// A zero total means no count items or a zero base gem, so the state is skipped
			// without starting its animation or setting a wait.
			fsm.next();
			return;
		}

		//	カウント
		_ui.countCountItem();

		WorldResultDefData wrDefine = SingletonBase<DefineManager>.getInstance().worldResultDef;
		if (wrDefine == null) {
			return;
		}
		//	ウェイト時間を取得する
		_waitTime = wrDefine.postCountInterval;
	}


	//	スペシャルアイテム表示状態の生成
	private void entryDispSpecialItem(FsmSystem fsm) {
		if (_ui == null) {
			return;
		}

		//	スペシャルアイテムが取得されていない場合、カウント状態は経由しないことに
		if (_specialItemTotalScore == 0) {
			// Same skip rule as the count items, applied to the special-item total.
			fsm.next();
			return;
		}

		//	カウント
		_ui.countSpecialItem();

		WorldResultDefData wrDefine = SingletonBase<DefineManager>.getInstance().worldResultDef;
		if (wrDefine == null) {
			return;
		}
		//	ウェイト時間を取得する
		_waitTime = wrDefine.postSpecialInterval;
	}


	//	コンティニュー回数表示状態の生成
	private void entryDispNoContinue(FsmSystem fsm) {
		if (_ui == null) {
			return;
		}

		//	コンティニューを利用していなかった場合、スキップ状態は経由しないことに
		if (_ui.isNoContinueDisplay == false) {
			fsm.next();
			return;
		}

		//	コンティニューの表示
		_ui.dispNoContinue();

		WorldResultDefData wrDefine = SingletonBase<DefineManager>.getInstance().worldResultDef;
		if (wrDefine == null) {
			return;
		}
		//	ウェイト時間を取得する
		_waitTime = wrDefine.postNoContinueInterval;
	}


	//	所有Gem数表示状態の生成
	private void entryDispTotalGem(FsmSystem fsm) {
		if (_ui == null) {
			return;
		}

		//	所有Gem数を表示する
		_ui.countTotalGem(UIUtility.GEM_CHANGE_TIME);

		WorldResultDefData wrDefine = SingletonBase<DefineManager>.getInstance().worldResultDef;
		if (wrDefine == null) {
			return;
		}
		//	ウェイト時間を取得する
		_waitTime = wrDefine.postTotalInterval;
	}


	//	評価表示状態の生成
	private void entryDispEvaluation(FsmSystem fsm) {
		if (_ui == null) {
			return;
		}

		//	評価を表示する
		_ui.dispEvaluation();

		WorldResultDefData wrDefine = SingletonBase<DefineManager>.getInstance().worldResultDef;
		if (wrDefine == null) {
			return;
		}
		//	ウェイト時間を取得する
		_waitTime = wrDefine.postEvaluateInterval;
	}


	//	評価状態の終了
	private void exitDispEvaluation(FsmSystem fsm) {
		// Registered as the Exit handler of DISP_EVALUATION. No new-record flag is passed here,
		// since bNewRecord already went to _ui.init.
		if (_ui == null) {
			return;
		}

		//	NewRecordリボンを表示する
		_ui.dispNewRecordRibon();
	}


	//	Gem数加算表示状態の生成
	private void entryAddGem(FsmSystem fsm) {
		if (_ui == null) {
			return;
		}

		//	Gemを追加する
		_ui.addGem(UIUtility.GEM_CHANGE_TIME);

		WorldResultDefData wrDefine = SingletonBase<DefineManager>.getInstance().worldResultDef;
		if (wrDefine == null) {
			return;
		}
		//	ウェイト時間を取得する
		_waitTime = wrDefine.postAddInterval;
	}


	//	ボタンが押されるまで待つ状態の実行
	private FsmSystem.ACTION execWaitSubmitButton(FsmSystem fsm) {
		// The timer and the submit check both run every frame. When the wait runs out fsm.next()
		// is called, yet a submit in that same frame still switches to IDLE.
		_waitTime -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if (_waitTime <= 0.0f) {
			fsm.next();
		}

		GameSceneManager gsm =
			SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Inputs 0 to playerCount - npcCount - 1 are polled; with 4 players and 3 NPCs only index
		// 0 is checked, and the first press found ends the loop.
		int loopCount = gsm.param.playerCount - gsm.param.npcCount;
		for (int i = 0; i < loopCount; i++) {
			if (UIUtility.isInputSubmit(i) == false) {
				continue;
			}

			//	①Submitボタンが押された場合は、ステートを待機状態へ移行する
			SingletonBaseWithGameObject<SoundManager>.getInstance().play("SE_sys_cmn_00", -1.0f);
			fsm.setState(STATE.IDLE);
			break;
		}
		//	挑戦状回答待ち
		if (isInvited) {
			fsm.setState(STATE.IDLE);	
		}		

		return FsmSystem.ACTION.END;
	}


	//	Idle状態の生成
	private void entryIdle(FsmSystem fsm) {
		// Skipping to IDLE lands here, so every line the timed states would have revealed is set
		// to its final value at once.
		if (_ui == null) {
			return;
		}

		//	表示をすべて最終値にする
		_ui.dispAllImmediately();
	}

	//	待機状態の実行
	private FsmSystem.ACTION execIdle(FsmSystem fsm) {

		//挑戦状の回答待ち
		if( isInvited ) {			
			// An invitation takes priority over the normal next scene: GPMainMenu when
			// isInvitedToGP is set, otherwise MainMenu.
			string sceneName = "MainMenu";
			if( isInvitedToGP ) {
				sceneName = "GPMainMenu";
			}
			SingletonBaseWithGameObject<GameSceneManager>.getInstance()
				.moveScene(sceneName, SceneTransition.TransitionType.FADE);
			return FsmSystem.ACTION.END;
		}

		GameSceneManager gsm =
			SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		int loopCount = gsm.param.playerCount - gsm.param.npcCount;
		// A submit from any polled player plays the confirm sound and moves to the _nextSceneName
		// chosen in exitLoad.
		for (int i = 0; i < loopCount; i++) {
			if (UIUtility.isInputSubmit(i) == false) {
				continue;
			}

			//	①Submitボタンが押された場合は、次のシーンへ遷移する
			SingletonBaseWithGameObject<SoundManager>.getInstance().play("SE_sys_cmn_00", -1.0f);
			SingletonBaseWithGameObject<GameSceneManager>.getInstance()
				.moveScene(_nextSceneName, SceneTransition.TransitionType.FADE);
		}

		return FsmSystem.ACTION.END;
	}


	/// <summary>
	/// 新記録が出たかどうか
	/// </summary>
	private bool isNewRecord(int difficulty, int worldId, uint oldGems, uint newGems) {
		// Looks up thresholds by world ID alone; with no story info or no threshold array it
		// reports no record.
		StoryManager storyMgr = SingletonBase<StoryManager>.getInstance();
		StoryInfoDataTable.StoryInfoData storyInfo = storyMgr.getStoryInfoData((uint)worldId);

		if (storyInfo == null) {
			return false;
		}
		uint[] thresholds = storyInfo.gemThresholds;
		if (thresholds == null) {
			return false;
		}

		// newGems，oldGemsが適用されるGemの閾値の数を算出
		int threshNum = 0;
		int oldThreshNum = 0;

		// Counts the thresholds each value strictly exceeds. With thresholds {100, 200, 300}, old
		// 150 and new 250 give 1 and 2, which is a new record. New 180 also gives 1, so it is not
		// a record even though it is higher. A value equal to a threshold does not count.
		for (int i = 0; i < thresholds.Length; i++) {
			if (newGems > thresholds[i]) {
				threshNum++;
			}

			if (oldGems > thresholds[i]) {
				oldThreshNum++;
			}
		}

		// 前回のgemsで適用されたGemの閾値より多くの閾値が適用されていたら
		// 新記録
		if (threshNum > oldThreshNum) {
			return true;

		}
		return false;
	}

	protected override void onInvitation()
	{
	}
}
