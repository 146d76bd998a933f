/*
 * Fills the save-slot screen from StoryManager, SaveDataManager and the scene parameters that
 * SaveDataSelectScene prepared, and passes button presses back to that scene. init must run first:
 * it stores the scene reference, and every button handler returns early until that reference is
 * set. The panel shows the lead character's icon, difficulty, stage name or "---", a star total
 * over all cleared worlds, and player 0's stats and items. Starting over when a save already
 * exists opens a confirmation dialog, and forceFromBeginning skips that check.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// セーブデータ選択UI.
/// </summary>
public partial class SaveDataSelectUI : AbstractUIBase {
	[SerializeField]
	private Image _characterIconImage = null;
	[SerializeField]
	private LocaleString _stageNumberText = null;
	[SerializeField]
	private LocaleString _modeText = null;

	[SerializeField]
	private LocaleString _caption = null;
	/// <summary>
	/// Locale text IDs passed to setLocaleString for the restart and continuation captions.
	/// </summary>
	private const int RESTART_CAPTION = 529;
	private const int CONTINUATION_CAPTION = 532;

	[SerializeField]
	private Text _starText = null;
	[SerializeField]
	private Text _fireText = null;
	[SerializeField]
	private Text _bombText = null;
	[SerializeField]
	private Text _speedText = null;

	[SerializeField]
	private GameObject _gloveImage = null;
	[SerializeField]
	private GameObject _punchImage = null;
	[SerializeField]
	private GameObject _kickImage = null;
	[SerializeField]
	private GameObject _penetrationImage = null;
	[SerializeField]
	private GameObject _elasticityImage = null;
	[SerializeField]
	private GameObject _fullFireImage = null;

	[SerializeField]
	private GameObject _clearIcon = null;

	[SerializeField]
	private Text _stockText = null;

	[SerializeField]
	private Button _continueButton = null;
	[SerializeField]
	private Button _beginningButton = null;

	/// <summary>
	/// Shown in place of a stage name for a new story, or for flow 0 after the story has been
	/// cleared at least once.
	/// </summary>
	private const string BEGINNING_ENDING = "---";
	
	[SerializeField]
	private Dialog  _confirmationDialog = null;

	private SaveDataSelectScene _scene = null;

	//リソース初期化
	public void init(SaveDataSelectScene scene, IHandle defResHandle, bool isFirstTime) {
		_scene = scene;

		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		CharacterDataManager characterDataManager = SingletonBase<CharacterDataManager>.getInstance();
		ContentManager contentManager = SingletonBaseWithGameObject<ContentManager>.getInstance();

		CharacterDataManager.CharacterID characterId = gameSceneManager.param.characterParams[0].characterId;
		CharacterInfoDataTable.CharacterInfoData characterInfo = characterDataManager.getCharacterInfo(characterId);
		if(_characterIconImage != null && characterInfo != null) {
			_characterIconImage.sprite = contentManager.getCharacterIcon(characterId, characterInfo.largeIcon);
			_characterIconImage.SetNativeSize();
		}
		
		//ストーリー情報のUIへの設定
		StoryManager storyManager = SingletonBase<StoryManager>.getInstance();
		SaveDataManager saveDataManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		if(_modeText != null) {
			_modeText.setLocaleString(storyManager.curDifficultyData.dispName);
		}

		if(_stageNumberText != null) {
			if(storyManager.storyFlowId == 0 && saveDataManager.systemData.storyClearCount != 0) {
				_stageNumberText.setStringDirectly(BEGINNING_ENDING);
			} else {
				_stageNumberText.setLocaleString(_stageNumberText.textKey, new LocaleUtility.SaveDataStageNameReplaceProc(gameSceneManager.param.storyParam));
			}
		}

		// With no save, only the beginning button is usable: it is selected, given an empty
		// Navigation so focus cannot move off it, and the continue button is hidden.
		if(isFirstTime) {
			if(_beginningButton != null) {
				EventSystem.current.SetSelectedGameObject(_beginningButton.gameObject);
				_beginningButton.navigation = new Navigation();
			}

			if(_continueButton != null) {
				_continueButton.gameObject.SetActive(false);
			}

			_stageNumberText.setStringDirectly(BEGINNING_ENDING);
		}


		if(_starText != null) {
			int starCount = getStarCount();
			_starText.text = starCount.ToString();
		}

		setPlayInfo();
	}
	
	/// <summary>
	/// If a save already exists, this opens the confirmation dialog instead of overwriting the save
	/// at once.
	/// </summary>
	public void fromBeginning() {
		if(_scene == null) {
			return;
		}

		// 途中までプレイしたセーブデータがある

		if(!_scene.isFirstTime) {
			openConfirmationDialog();
			return;
		}

		_scene.fromBeginning();
	}

	public void forceFromBeginning() {
		if (_scene == null) {
			return;
		}
		_scene.fromBeginning();
	}

	public void fromContinuation() {
		if(_scene == null) {
			return;
		}

		_scene.fromContinuation();
	}
	

	public void onCancel() {
		if(_scene == null) {
			return;
		}

		_scene.movePreviousScene();
	}

	public void setRestartCaption() {
		if (_caption == null) {
			return;
		}
		_caption.setLocaleString(RESTART_CAPTION);
	}

	public void setContinuationCaption() {
		if (_caption == null) {
			return;
		}
		_caption.setLocaleString(CONTINUATION_CAPTION);
	}

	//ステータス設定
	private void setPlayInfo() {
		//ストーリーマネージャー、セーブデータマネージャー
		StoryManager storyManager = SingletonBase<StoryManager>.getInstance();
		SaveDataManager saveDataManager = SingletonBaseWithGameObject<SaveDataManager>.getInstance();

		StoryManager.PlayerInfo playerInfo = storyManager.playerInfos[0];
		PlayerItemBase playerItem = playerInfo.playerItem;
		if(playerItem != null) {
			int fireRange = 0;
			int bombBuff = 0;
			int moveSpeed = 0;
			UIUtility.calcPlayerParam(playerItem, out fireRange, out bombBuff, out moveSpeed);

			if(_fireText != null) {
				_fireText.text = fireRange.ToString();
			}
			if(_bombText != null) {
				_bombText.text = bombBuff.ToString();
			}
			if(_speedText != null) {
				_speedText.text = moveSpeed.ToString();
			}
			if(_stockText != null) {
				_stockText.text = storyManager.playerStockNum.ToString();
			}

			//クリア状況
			if(_clearIcon != null) {
				bool isCleared = (saveDataManager.systemData.storyClearCount != 0);
				_clearIcon.SetActive(isCleared);
			}


			//アイテム
			if(_punchImage != null) {
				bool withPunchItem = playerItem.getItemCount(ItemTypedef.TYPE.PUNCH) > 0;
				_punchImage.SetActive(withPunchItem);
			}

			if(_gloveImage != null) {
				bool withGloveItem = playerItem.getItemCount(ItemTypedef.TYPE.POWER_GLOVE) > 0;
				_gloveImage.SetActive(withGloveItem);
			}

			if(_fullFireImage != null) {
				bool withFullFireItem = playerItem.getItemCount(ItemTypedef.TYPE.FIRE_FULL) > 0;
				_fullFireImage.SetActive(withFullFireItem);
			}

			if(_kickImage != null) {
				bool withKickItem = playerItem.getItemCount(ItemTypedef.TYPE.KICK) > 0;
				_kickImage.SetActive(withKickItem);
			}

			// Both bomb icons are hidden first, then at most one is shown; bomb types other than
			// these two show neither.
			if(_elasticityImage != null && _penetrationImage != null) {
				_elasticityImage.SetActive(false);
				_penetrationImage.SetActive(false);

				switch(playerItem.getBombType()) {
					case Bomb.TYPE.ELASTICITY:
						_elasticityImage.SetActive(true);
						break;
					case Bomb.TYPE.PENETRATION:
						_penetrationImage.SetActive(true);
						break;
				}
			}
		}
	}

	/// <summary>
	/// Adds up stars over every difficulty and every story world in that difficulty, counting only
	/// worlds that are cleared and have gem thresholds. UIUtility.getStarCount turns each world
	/// score into stars, so two cleared worlds worth 2 and 3 stars give 5.
	/// </summary>
	private int getStarCount(){
		SaveDataManager saveData = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		StoryManager storyManager = SingletonBase<StoryManager>.getInstance();

		DifficultyDataTable difficultyDatas = storyManager.difficultyDatas;

		int result = 0;

		if(difficultyDatas != null) {
			for(int difficulty = 0; difficulty < difficultyDatas.difficultyDataCount; difficulty++) {
				DifficultyDataTable.DifficultyData difficultyData = difficultyDatas.getDifficultyData(difficulty);

				if(difficultyData == null) {
					continue;
				}

				StoryInfoDataTable storyInfoDatas = storyManager.getStoryInfoDataTable(difficultyData.difficultyName);
				if(storyInfoDatas == null) {
					continue;
				}

				for(int count = storyInfoDatas.storyInfoDataCount, index = 0; index < count; index++) {
					StoryInfoDataTable.StoryInfoData storyInfoData = storyInfoDatas.getStoryInfoData(index);
					if(storyInfoData == null) {
						continue;
					}

					uint worldId = storyInfoData.worldId;

					bool isCleared = saveData.systemData.isCleared((int)difficulty, (int)worldId);
					if(!isCleared) {
						continue;
					}

					uint[] gemThresholds = storyInfoData.gemThresholds;
					if(gemThresholds == null) {
						continue;
					}
					uint worldScore = saveData.systemData.getWorldScore((int)difficulty, (int)worldId);

					result += UIUtility.getStarCount(worldScore, gemThresholds);
				}
			}
		}

		return result;
	}

	private void openConfirmationDialog() {
		if(_confirmationDialog == null) {
			return;
		}

		_confirmationDialog.open(0);
	}
}
