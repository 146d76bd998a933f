/*
 * Runs the story save-slot screen: it loads shared definitions, shows the slot UI, and then either
 * starts a new story or resumes the saved one. Awake registers four states (init, load, main,
 * moveScene), and mainUpdate drives them each frame through _fsm. Init rebuilds StoryManager and
 * the scene parameters from the save, load waits for the define pack and character content, and
 * main hands control to SaveDataSelectUI. The UI then calls fromBeginning or fromContinuation, and
 * each of these queues a scene move and switches to moveScene. _isFirstTime and _defResHdl are set
 * during init and load and are read by the UI and by mainDestroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SaveDataSelectScene : SceneBase {
	//------ private ------

	// 遷移元シーン
	private const string PREVIOUS_SCENE = "MainMenu";
	// オープニングムービーキー

	private const string OPENING_MOVIE_KEY = "OPENING";

	/// <summary>
	/// State names used both to register FsmState entries and to switch states; "moveScene" is also
	/// written as a literal in fromBeginning and playStart, so it must stay equal to MOVESCENE.
	/// </summary>
	private struct STATE {
		public const string INIT = "init";
		public const string LOAD = "load";
		public const string MAIN = "main";
		public const string MOVESCENE = "moveScene";
	}

	// 初期プレイヤー数
	private const int INIT_PLAYER_COUNT = 1;

	// 画面管理

	[SerializeField]
	private SaveDataSelectUI _ui = null;

	// FSM
	private FsmSystem _fsm = new FsmSystem();
	private IHandle _defResHdl = null;

	/// <summary>
	/// Set in entryInit to true when no story save exists; fromContinuation refuses to run while it
	/// is true.
	/// </summary>
	private bool _isFirstTime = false;
	public bool isFirstTime {
		get {
			return _isFirstTime;
		}
	}


	/// <summary>
	/// Starts a new story at world 1, flow 0: it fills StoryManager and the scene parameters,
	/// queues the opening movie scene, overwrites the story save with fresh values and starts
	/// saving it.
	/// </summary>
	public void fromBeginning() {
		StoryManager story = SingletonBase<StoryManager>.getInstance();

		story.setWorldId(1, 0);
		story.initStoryFlowId();
		story.setDefaultDifficulty();

		StoryInfoDataTable.StoryInfoData storyInfoData = story.curStoryInfo.getStoryInfoData(0);
		// プレイヤー数はストーリーデフォルトデータ内に記載されてい数に従う
		if(storyInfoData != null) {
			// The player stock comes from the first story info entry; if there is no entry, the
			// stock is left as StoryManager already had it.
			story.initPlayerStockNum(storyInfoData.worldId);
		}

		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		gameSceneManager.param.storyParam.worldId = 1;
		gameSceneManager.param.storyParam.stageId = 0;

		// ムービーパラメータをオープニング仕様に

		gameSceneManager.param.movieParam.setKey(SaveDataSelectScene.OPENING_MOVIE_KEY);
		// Together with OPENING_MOVIE_KEY, this selects the first opening movie for MoviePlayScene
		// to play.
		gameSceneManager.param.movieParam.setIndex(0);

		// ムービーへ

		string sceneName = SceneNames.MoviePlayScene();
		gameSceneManager.moveScene(sceneName, SceneTransition.TransitionType.FADE);
		// Entering moveScene disables UI input, so the slot buttons cannot fire again during the
		// fade.
		_fsm.setState("moveScene");

		SaveDataManager saveData = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		CharacterDataManager characterData = SingletonBase<CharacterDataManager>.getInstance();

		// セーブデータ設定

		saveData.storyData.setStoryFlowId(story.worldId, story.storyFlowId);

		// Only character slots 0 and 1 are marked alive here, regardless of how many
		// characterDatas exist.
		for(int i=0;i<2;i++) {
			saveData.storyData.setCharacterAlive(i, true);
		}

		saveData.storyData.resetStoryPlayParams();

		// Every save slot i gets the i-th character in sorted order and the first top-knot
		// overall; for example, slot 2 gets sorted character 2 and top-knot index 0.
		for(int i=0;i<saveData.storyData.characterDatas.Length;i++) {
			CharacterDataManager.CharacterID characterId = new CharacterDataManager.CharacterID(characterData.getCharacterInfoFromSorted(i));
			CharacterDataManager.TopKnotID topKnotId = new CharacterDataManager.TopKnotID(characterData.getTopKnotInfoByTotalIndex(0));
			saveData.storyData.characterDatas[i].characterId.set((sbyte)characterId.contentType, characterId.characterId);
			saveData.storyData.characterDatas[i].topKnotId.set((sbyte)topKnotId.contentType, topKnotId.topKnotId);
		}

		saveData.storyData.difficulty = (int)story.curDifficultyData.id;
		saveData.storyData.stock = story.playerStockNum;

		// カメラの配置を0にしておく
		if(saveData.systemData.storyCameraOperationType == SaveDataManager.SystemData.STORY_CAMERA_OPERATION_TYPE.MANUAL) {
			// Only manual camera mode keeps a camera index in the save, so a new story starts it
			// from index 0.
			saveData.storyData.cameraParamIndex = 0;
		}

		// セーブ開始
		
		saveData.startStorySave();
	}

	
	/// <summary>
	/// Resumes from the saved world and main flow; playStart(false) keeps the current flow instead
	/// of advancing it.
	/// </summary>
	public void fromContinuation() {
		// セーブデータ未存在
		if(_isFirstTime) {
			return;
		}

		// セーブデータ内容から遷移
		SaveDataManager saveData = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		StoryManager story = SingletonBase<StoryManager>.getInstance();

		story.setWorldId(saveData.storyData.worldId, saveData.storyData.mainStoryFlowId);

		playStart(false);
	}


	//------ MonoBehaviour ------

	// Use this for initialization
	private void Awake() {
		// 初期化
		_fsm.init(new IFsmState[]{
			new FsmState(STATE.INIT, entryInit, null, null),
			new FsmState(STATE.LOAD, entryLoad, execLoad, null),
			new FsmState(STATE.MAIN, entryMain, execMain, null),
			new FsmState(STATE.MOVESCENE, entryMoveScene, null, null)
		});
	}

	/// <summary>
	/// Releases the define pack loaded in entryLoad; the handle is cleared so it is not unloaded
	/// twice.
	/// </summary>
	protected override void mainDestroy() {
		base.mainDestroy();

		//リソースマネージャ
		ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if(resourceManager != null && _defResHdl != null) {
			resourceManager.unload(_defResHdl);
			_defResHdl = null;
		}
	}

	// Update is called once per frame
	protected override void mainUpdate() {
		base.mainUpdate();

		_fsm.execute();
	}


	//------ private ------

	//初期化
	void entryInit(FsmSystem fsm) {
		// movePreviousScene goes back here unless execMain later changes the target on a GP
		// invitation.
		_previousScene = PREVIOUS_SCENE;

		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);
		
		//シーンマネージャー,セーブデータマネージャー
		SaveDataManager saveDataManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		// When a save exists, the story position is restored and then normalised before the UI
		// sees it. If the saved flow is an END event, the story restarts at world 1, flow 0. If it
		// is NEXT_WORLD, it moves to flow 0 of the next world. The new position is written back to
		// the save only when that flow exists; otherwise storyParam keeps the original flow data.
		_isFirstTime = !(saveDataManager.isExistsStoryData());
		if(!_isFirstTime) {
			StoryManager story = SingletonBase<StoryManager>.getInstance();

			//ストーリマネージャー初期化(セーブデータ初期値設定)
			story.setFromSaveDataAll(saveDataManager.storyData);

			StoryFlowDataTable storyFlow = story.getStoryFlow(story.worldId);
			if(storyFlow != null) {
				StoryFlowDataTable.StoryFlowData storyFlowData = storyFlow.findByStoryFlowId(story.storyFlowId);
				if(storyFlowData != null) {
					//リセット
					if(storyFlowData.eventType == StoryFlowTypedef.EVENT_TYPE.END) {
						story.setWorldId(1, 0);

						storyFlow = story.getStoryFlow(story.worldId);
						StoryFlowDataTable.StoryFlowData findStoryFlowData = storyFlow.findByStoryFlowId(story.storyFlowId);
						if(findStoryFlowData != null) {
							saveDataManager.storyData.worldId = story.worldId;
							saveDataManager.storyData.mainStoryFlowId = story.storyFlowId;
							storyFlowData = findStoryFlowData;
						}
					} else if(storyFlowData.eventType == StoryFlowTypedef.EVENT_TYPE.NEXT_WORLD) {
						story.setWorldId(story.worldId + 1, 0);

						storyFlow = story.getStoryFlow(story.worldId);
						StoryFlowDataTable.StoryFlowData findStoryFlowData = storyFlow.findByStoryFlowId(story.storyFlowId);
						if(findStoryFlowData != null) {
							saveDataManager.storyData.worldId = story.worldId;
							saveDataManager.storyData.mainStoryFlowId = story.storyFlowId;
							storyFlowData = findStoryFlowData;
						}
					}
					gameSceneManager.param.storyParam.set(storyFlowData);
				}
			}
		}

		//シーンパラメータ作成
		CharacterDataManager characterDataManager = SingletonBase<CharacterDataManager>.getInstance();

		SaveDataManager.StoryData.CharacterData[] datas = saveDataManager.storyData.characterDatas;
		MoveSceneParam.CharacterParam[] characterParams = gameSceneManager.param.characterParams;

		// i is shared by both loops: the first fills slots that exist in the save, and the second
		// clears the rest. For example, with 2 save slots and 4 parameter slots, slots 2 and 3 are
		// reset. characterParams must hold at least as many entries as characterDatas.
		int i=0;
		gameSceneManager.param.playerCount = 0;
		gameSceneManager.param.npcCount = 0;
		for(;i<saveDataManager.storyData.characterDatas.Length;i++) {

			SaveDataManager.StoryData.CharacterData.CharacterID characterId = datas[i].characterId;
			if(CharacterDataManager.CharacterID.INVALID_ID == characterId) {
				// A skipped slot keeps whatever characterParams already held and is not counted in
				// playerCount.
				continue;
			}
				
			// Only slot 0 is player-controlled; the other valid slots get NONE but still add to
			// playerCount.
			if(i < 1) {
				characterParams[i].controlType = BattleDef.CONTROL_TYPE.PLAYER;
			} else {
				characterParams[i].controlType = BattleDef.CONTROL_TYPE.NONE;
			}
			characterParams[i].characterId.set(datas[i].characterId);
			characterParams[i].topKnotId.set(datas[i].topKnotId);
			
			CharacterInfoDataTable.CharacterInfoData characterInfo = characterDataManager.getCharacterInfo(characterParams[i].characterId);
			int statusId = 0;
			if(characterInfo != null) {
				statusId = characterInfo.normalStatusId;
			}
			characterParams[i].statusId = statusId;

			gameSceneManager.param.playerCount++;
		}

		for(;i<gameSceneManager.param.characterParams.Length;i++) {
			characterParams[i].controlType = BattleDef.CONTROL_TYPE.NONE;
			characterParams[i].characterId = CharacterDataManager.CharacterID.INVALID_ID;
			characterParams[i].topKnotId = CharacterDataManager.TopKnotID.INVALID_ID;
			characterParams[i].statusId = 0;
		}

		// Advances with next() rather than naming LOAD; in Awake, LOAD is registered right after
		// INIT.
		fsm.next();
	}

	//リソースロード
	void entryLoad(FsmSystem fsm) {
		//リソースマネージャー
		ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		_defResHdl = resourceManager.load("define/define_pack");
	}

	/// <summary>
	/// Stays in load until the define pack is ready and ContentManager has finished loading
	/// characters; returning END without next() retries on the next frame.
	/// </summary>
	FsmSystem.ACTION execLoad(FsmSystem fsm) {
		//リソースマネージャー
		ResourceManager resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		ContentManager contentManager = SingletonBaseWithGameObject<ContentManager>.getInstance();
		if(!resourceManager.isLoaded(_defResHdl) || contentManager.isLoadingCharacter) {
			return FsmSystem.ACTION.END;
		}
		
		//UI初期化
		fsm.next();

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// The UI needs _defResHdl, so it is initialised only after execLoad has confirmed the pack is
	/// loaded.
	/// </summary>
	void entryMain(FsmSystem fsm) {
		//UI初期化
		_ui.init(this, _defResHdl, _isFirstTime);

		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive(eventSystem, true);

		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		gameSceneManager.open(SceneTransition.TransitionType.SAME_CLOSE, 0.5f, false);
	}

	/// <summary>
	/// Invitations are handled here instead of through onInvitation: the scene returns to MainMenu,
	/// or to GPMainMenu for a GP invitation.
	/// </summary>
	FsmSystem.ACTION execMain(FsmSystem fsm) {
		if(isInvited) {
			if(isInvitedToGP) {
				_previousScene = "GPMainMenu";
			}
			movePreviousScene();
		}
		return FsmSystem.ACTION.END;
	}

	void entryMoveScene(FsmSystem fsm) {
		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);
	}
	
	//ストーリ再生
	void playStart(bool incStoryFlow) {
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		StoryManager storyManager = SingletonBase<StoryManager>.getInstance();
		MapDataManager mapDataManager = SingletonBase<MapDataManager>.getInstance();
		CharacterDataManager characterDataManager = SingletonBase<CharacterDataManager>.getInstance();

		string sceneName = string.Empty;

		//シーンパラメータ初期化
		sceneName = StoryUtility.initToNext(gameSceneManager, storyManager, mapDataManager, characterDataManager, incStoryFlow);
		if(sceneName == "StoryBattle") sceneName = "StageSetup";

		if(string.IsNullOrEmpty(sceneName)) {
			return;
		}

		gameSceneManager.moveScene(sceneName, SceneTransition.TransitionType.FADE);
		_fsm.setState("moveScene");
	}

	/// <summary>
	/// Left empty so SceneBase does not soft-reset on an invitation; execMain handles it.
	/// </summary>
	protected override void onInvitation() {
	}
}
