/*
 * Drives the offline pre-battle setup screen through a fixed chain of panels: rule, map, team,
 * emblem, then character. Each submit handler first has the current panel write its choices into
 * the shared GameSceneManager parameters, then closes it and opens the next. Each cancel handler
 * closes the current panel and reopens the previous one. Every show method sets a target height
 * and restarts a countdown, and Update uses that countdown to ease the gray backdrop toward the
 * new panel's height.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// GPオフラインレディUI.
/// </summary>
public partial class GPOfflineReadyUI : AbstractUIBase, GPUtilityButtonPanel.IInputUtility
{
	/// <summary>
	/// 無効なプレイヤーインデックス.
	/// </summary>
	public const int INVALID_PLAYER_INDEX = -1;
	/// <summary>
	/// プレイヤー１インデックス.
	/// </summary>
	public const int PLAYER1_INDEX = 0;
	/// <summary>
	/// COM使用時のデフォルト名結合用文字列.
	/// </summary>
	private const string COM_NAME_INTERFIX = " ";
	/// <summary>
	/// COM使用時のデフォルト名結合用locale key.
	/// </summary>
	private const int COM_LOCALE_KEY = 334;

	/// <summary>
	/// 範囲変更時間.
	/// </summary>
	private const float CHANGE_TIME = 0.2f;

	/// <summary>
	/// シーン.
	/// </summary>
	[SerializeField]
	private GPOfflineReadyScene _scene = null;
	/// <summary>
	/// キャプション.
	/// </summary>
	[SerializeField]
	private LocaleString _caption = null;
	/// <summary>
	/// コントローラダイアログ.
	/// </summary>
	[SerializeField]
	private Dialog _controllerDialog = null;
	/// <summary>
	/// ルールセレクトパネル.
	/// </summary>
	[SerializeField]
	private GPOfflineRulePanel _rulePanel = null;
	/// <summary>
	/// マップセレクトパネル.
	/// </summary>
	[SerializeField]
	private GPMapSelectPanel _mapPanel = null;
	/// <summary>
	/// チームセレクトパネル.
	/// </summary>
	[SerializeField]
	private GPTeamSelectPanel _teamPanel = null;
	/// <summary>
	/// エンブレムセレクトパネル.
	/// </summary>
	[SerializeField]
	private GPEmblemSelectPanel _emblemPanel = null;
	/// <summary>
	/// キャラクタセレクトパネル.
	/// </summary>
	[SerializeField]
	private GPOfflineCharacterselectPanel _characterPanel = null;
	/// <summary>
	/// 強制的に横持ち設定ユーティリティボタンパネル.
	/// </summary>
	[SerializeField]
	private GPUtilityButtonPanel _forciblyAsSetSidewaysPanel = null;

	/// <summary>
	/// 次へ矢印表示用ゲームオブジェクト.
	/// </summary>
	[SerializeField]
	private GameObject _nextArrow = null;
	/// <summary>
	/// 次へ矢印アニメーション.
	/// </summary>
	[SerializeField]
	private Animator _nextArrowAnimator = null;
	/// <summary>
	/// 戦闘へ行く表示のゲームオブジェクト.
	/// </summary>
	[SerializeField]
	private Animator _gotoBattleObj = null;

	/// <summary>
	/// グレイ表示部分のトランスフォーム.
	/// </summary>
	[SerializeField]
	private RectTransform _baseGrayTransform = null;

	/// <summary>
	/// 強制的に横持ち設定ダイアログ.
	/// </summary>
	[SerializeField]
	private NotificationDialog _forciblyAsSetSidewaysDialog = null;

	/// <summary>
	/// 目標の高さ.
	/// </summary>
	private float _targetHeight;
	/// <summary>
	/// 経過時間.
	/// </summary>
	private float _elapsedTime;
	/// <summary>
	/// 戦闘へいくときのフラグ.
	/// </summary>
	private bool _isGotoBattle;

	/// <summary>
	/// 初期化.
	/// </summary>
	/// <param name="spriteController">アイコン用スプライトコントローラ</param>
	/// <param name="uiCommonHdl">UI共通ハンドル</param>
	public void init(IIconSpriteController spriteController, IHandle uiCommonHdl)
	{
		// ルールセレクトパネルを初期化する.
		if (_rulePanel != null)
		{
			// Each panel is initialized only when it is assigned in the inspector, so a missing
			// panel is skipped instead of throwing.
			_rulePanel.init();
		}

		// マップセレクトパネルを初期化する.
		if (_mapPanel != null)
		{
			_mapPanel.init();
		}

		// チームセレクトパネルを初期化する.
		if (_teamPanel != null)
		{
			_teamPanel.init(this, 6);
		}

		// エンブレムセレクトパネルを初期化する.
		if (_emblemPanel != null)
		{
			_emblemPanel.init(this);
		}

		// キャラクタセレクトパネルを初期化する.
		if (_characterPanel != null)
		{
			_characterPanel.init(spriteController, uiCommonHdl);
		}

		// 強制的に横持ち設定ユーティリティボタンパネル初期化.
		if (_forciblyAsSetSidewaysPanel != null)
		{
			// The utility button panel receives this object as its input receiver, so its button
			// presses come back to onInputUtility01.
			_forciblyAsSetSidewaysPanel.init(this);
		}

		// キャプションをクリアする.
		if (_caption != null)
		{
			_caption.setStringDirectly(string.Empty);
		}

		// 範囲を初期化する.
		setGrayHeight(0f);
		_elapsedTime = 0f;

		// すすめ非表示.
		UIUtility.setActive(_gotoBattleObj, false);
	}

	/// <summary>
	/// ルールセレクトパネルで決定されたとき.
	/// </summary>
	public void onSubmitRuleSelect()
	{
		// ルール情報を設定する.
		if (_rulePanel != null)		
		{
			// setRuleInfo must run before the map panel opens, because later panels size
			// themselves from the maxPlayer value it stores.
			_rulePanel.setRuleInfo();
			_rulePanel.close();
		}

		// マップセレクトパネルを開く.
		showMapPanel();
	}

	/// <summary>
	/// ルールセレクトパネルでキャンセルされたとき.
	/// </summary>
	public void onCancelRuleSelect()
	{
		if (_scene == null)
		{
			return;
		}

		_scene.onCancelRuleSelect();
	}

	/// <summary>
	/// ステージセレクトパネルで決定されたとき.
	/// </summary>
	public void onSubmitStageSelect()
	{
		// マップ情報を設定する.
		if (_mapPanel != null)
		{
			_mapPanel.setStageInfo();
			_mapPanel.close();
		}

		// チームセレクトパネルを開く.
		if (_teamPanel != null)
		{
			// The team panel is reset with maxPlayer, which setRuleInfo derived from the team
			// member count chosen on the rule panel.
			GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

			_teamPanel.reset(gameSceneMgr.param.multiplayParam.maxPlayer);
			showTeamPanel();
		}

		// Hands the EventSystem's current selection straight back to SetSelectedGameObject,
		// re-applying it after the panel swap.
		EventSystem eventSystem = EventSystem.current;
		GameObject eventObj = eventSystem.currentSelectedGameObject;
		eventSystem.SetSelectedGameObject(eventObj);
	}

	/// <summary>
	/// ステージセレクトパネルでキャンセルされたとき.
	/// </summary>
	public void onCancelStageSelect()
	{
		// マップセレクトパネルを閉じる.
		if (_mapPanel != null)
		{
			_mapPanel.close();
		}

		// ルールセレクトパネルを開く.
		showRulePanel();
	}

	/// <summary>
	/// チームセレクトパネルで決定されたとき.
	/// </summary>
	public void onSubmitTeamSelect()
	{
		// チーム情報を設定する.
		if (_teamPanel != null)		
		{
			// The team choices are stored before closing, so going back from the emblem panel
			// keeps them.
			_teamPanel.setTeamInfo();
			_teamPanel.close();
		}

		// エンブレムセレクトパネルを開く.
		if (_emblemPanel != null)
		{
			GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

			// The emblem panel is rebuilt for the same maxPlayer count that the team panel used.
			_emblemPanel.reset(gameSceneMgr.param.multiplayParam.maxPlayer);
			showEmblemPanel();
		}
	}

	/// <summary>
	/// チームセレクトパネルでキャンセルされたとき.
	/// </summary>
	public void onCancelTeamSelect()
	{
		// チームセレクトパネルを閉じる.
		if (_teamPanel != null)
		{
			_teamPanel.close();
		}

		// マップセレクトパネルを開く.
		showMapPanel();

		EventSystem eventSystem = EventSystem.current;
		GameObject eventObj = eventSystem.currentSelectedGameObject;
		eventSystem.SetSelectedGameObject(eventObj);
	}

	/// <summary>
	/// エンブレムセレクトパネルで決定されたとき.
	/// </summary>
	public void onSubmitEmblemSelect()
	{
		// エンブレム情報を設定する.
		if (_emblemPanel != null)		
		{
			_emblemPanel.setEmblemInfo();
			_emblemPanel.close();
		}

		// キャラクタセレクトパネルを開く.
		if (_characterPanel != null)
		{
			GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

			// The player count is set before reset, so the reset builds its slots for the current
			// maxPlayer.
			_characterPanel.setPlayerCount(gameSceneMgr.param.multiplayParam.maxPlayer);
			_characterPanel.reset();
			showCharacterPanel();
		}
	}

	/// <summary>
	/// エンブレムセレクトパネルでキャンセルされたとき.
	/// </summary>
	public void onCancelEmbremSelect()
	{
		// エンブレムセレクトパネルを閉じる.
		if (_emblemPanel != null)
		{
			_emblemPanel.close();
		}

		// チームセレクトパネルを有効にする.
		if (_teamPanel != null)
		{
			// Join state is turned back on before the team panel is shown again, so the panel can
			// be operated after returning from the emblem step.
			_teamPanel.setJoinState(true);
		}

		// チームセレクトパネルを開く（きちんと操作可能にする）.
		showTeamPanel();
	}

	/// <summary>
	/// キャラクタセレクトパネルでキャンセルされたとき.
	/// </summary>
	public void onCancelCharacterSelect()
	{
		// キャラクタセレクトパネルを閉じる.
		if (_characterPanel != null)
		{
			_characterPanel.close();
		}

		// エンブレムセレクトパネルを有効にする.
		if (_emblemPanel != null)
		{
			// Same re-enable step as the emblem cancel handler, applied to the emblem panel when
			// backing out of character select.
			_emblemPanel.setJoinState(true);
		}

		// エンブレムセレクトパネルを開く（きちんと操作可能にする）.
		showEmblemPanel();
	}

	/// <summary>
	/// 戦闘へいく！.
	/// </summary>
	public void goToBattle()
	{
		if (_scene != null)
		{
			// The scene handles the transition itself; the lines below only update this UI,
			// setting the flag that makes onInputUtility01 return early and replacing the next
			// arrows with the go-to-battle indicator.
			_scene.gotoBattle();
		}

		// オブジェクト更新.
		_isGotoBattle = true;
		hideAllNextArrow();
		UIUtility.setActive(_gotoBattleObj, true);
	}

	/// <summary>
	/// ルールセレクトパネルを表示.
	/// </summary>
	public void showRulePanel()
	{
		if (_rulePanel != null)
		{
			// Each show method follows the same pattern: it opens the panel, records that panel's
			// height as the new target, and sets the countdown to CHANGE_TIME to start a 0.2
			// second resize in Update.
			_rulePanel.show(null);
			_targetHeight = _rulePanel.height;
			_elapsedTime = CHANGE_TIME;
		}
	}
	
	/// <summary>
	/// マップセレクトパネルを表示.
	/// </summary>
	public void showMapPanel()
	{
		if (_mapPanel != null)
		{
			_mapPanel.show(null);
			_targetHeight = _mapPanel.height;
			// Besides starting the resize, opening the map panel also switches the next-arrow
			// display to its static form.
			_elapsedTime = CHANGE_TIME;
		}

		// 終了ボタンは表示.
		showNormalNextArrow();
	}

	/// <summary>
	/// チームセレクトパネルを表示.
	/// </summary>
	public void showTeamPanel()
	{
		if (_teamPanel != null)
		{
			_teamPanel.show(null);
			_targetHeight = _teamPanel.height;
			_elapsedTime = CHANGE_TIME;
		}
	}
	
	/// <summary>
	/// エンブレムセレクトパネルを表示.
	/// </summary>
	public void showEmblemPanel()
	{
		if (_emblemPanel != null)
		{
			_emblemPanel.show(null);
			_targetHeight = _emblemPanel.height;
			_elapsedTime = CHANGE_TIME;
		}
	}

	/// <summary>
	/// キャラクタセレクトパネルを表示.
	/// </summary>
	public void showCharacterPanel()
	{
		if (_characterPanel != null)
		{
			_characterPanel.show(null);
			_targetHeight = _characterPanel.height;
			_elapsedTime = CHANGE_TIME;
		}
	}

	/// <summary>
	/// 最初に開くパネルが開かれているかどうフラグを返す.
	/// </summary>
	/// <returns>最初に開いているルールパネルを返す.</returns>
	public bool isOpendInitUI()
	{
		// If either reference is missing the method returns false, even when the other one is open
		// and idle.
		if(_rulePanel == null || _controllerDialog == null)
		{
			return false;
		}
		// True when either the rule panel or the controller dialog is open and idle.
		return _rulePanel.isOpenIdle() || _controllerDialog.isOpenIdle;
	}

	/// <summary>
	/// キャラクタ選択情報を設定する.
	/// </summary>
	public void setPlayerInfos()
	{
		if (_characterPanel != null)
		{
			_characterPanel.setPlayerInfo();
		}
	}

	/// <summary>
	/// キャプションを設定.
	/// </summary>
	/// <param name="showString">表示する文字列</param>
	public void setCaption(string showString)
	{
		if(_caption == null)
		{
			return;
		}
		_caption.setStringDirectly(showString);
	}

	/// <summary>
	/// シーン移動するときの処理.
	/// </summary>
	public void onMoveScene()
	{
		if (_characterPanel != null)
		{
			_characterPanel.onMoveScene();
		}
	}

	/// <summary>
	/// コントローラダイアログを開く.
	/// </summary>
	public void openControllerDialog()
	{
		if(_controllerDialog == null)
		{
			return;
		}
		_controllerDialog.open(0);
	}

	/// <summary>
	/// コントローラダイアログを閉じる.
	/// </summary>
	public void closeControllerDialog()
	{
		if(_controllerDialog == null)
		{
			return;
		}
		_controllerDialog.close();
	}

	/// <summary>
	/// ボイスが鳴っているかどうかを返す.
	/// </summary>
	/// <returns>ボイスが鳴っていたらtrue.</returns>
	public bool isPlayingVoices()
	{
		if(_characterPanel == null)
		{
			return false;
		}
		return _characterPanel.isPlayingVoices();
	}

	/// <summary>
	/// ボイスをフェードアウトさせる.
	/// </summary>
	public void voiceFadeOut()
	{
		if(_characterPanel == null)
		{
			return;
		}
		_characterPanel.voiceFadeOut();
	}

	/// <summary>
	/// ルールパネルが遷移中かどうかを返します.
	/// </summary>
	/// <returns>遷移中ならtrue</returns>
	public bool isTransitionRulePanel()
	{
		if(_rulePanel == null || _rulePanel.animator == null)
		{
			return false;
		}
		// Only layer 0 of the rule panel's animator is checked for an active transition.
		return _rulePanel.animator.IsInTransition(0);
	}

	/// <summary>
	/// コントローラダイアログが遷移中かどうかを返します.
	/// </summary>
	/// <returns>遷移中ならtrue</returns>
	public bool isTransitionControllerDialog()
	{
		if(_controllerDialog == null)
		{
			return false;
		}
		return _controllerDialog.isOpen;
	}

	/// <summary>
	/// 強制的に横持ち設定ダイアログ表示中.
	/// </summary>
	/// <returns>表示していなければ false.</returns>
	public bool isOpenForciblyAsSetSidewaysDialog()
	{
		return (_forciblyAsSetSidewaysDialog != null && _forciblyAsSetSidewaysDialog.isOpen);
	}

	/// <summary>
	/// 強制的に横持ち設定にする.
	/// </summary>
	public void forciblyAsSetSideways()
	{
		// Switches every input assignment to single mode through the InputAdapter singleton; this
		// does not check whether the dialog is open.
		SingletonBaseWithGameObject<InputAdapter>.getInstance().setAllAssignmentModeSingle();
	}

	/// <summary>
	/// 強制的に横持ち設定ダイアログを開く.
	/// </summary>
	public void openForciblyAsSetSidewaysDialog()
	{
		if (_forciblyAsSetSidewaysDialog == null)
		{
			return;
		}
		_forciblyAsSetSidewaysDialog.open(0);
	}

	/// <summary>
	/// 全ての次へ矢印を非表示表示にする.
	/// </summary>
	public void hideAllNextArrow()
	{
		if (_nextArrow != null)
		{
			_nextArrow.SetActive(false);
		}
		// The static arrow and the animated arrow are toggled as a pair, and the show methods
		// below leave at most one of them visible.
		UIUtility.setActive(_nextArrowAnimator, false);
	}

	/// <summary>
	/// 標準の次へ矢印を表示にする.
	/// </summary>
	public void showNormalNextArrow()
	{
		if (_nextArrow != null)
		{
			_nextArrow.SetActive(true);
		}
		UIUtility.setActive(_nextArrowAnimator, false);
	}

	/// <summary>
	/// アニメーションする矢印を表示にする.
	/// </summary>
	public void showAnimatedNextArrow()
	{
		if (_nextArrow != null)
		{
			_nextArrow.SetActive(false);
		}
		UIUtility.setActive(_nextArrowAnimator, true);
	}

	/// <summary>
	/// キャラクターのインデックスを取得する.
	/// </summary>
	/// <returns>キャラクターのインデックス.</returns>
	/// <param name="characterID">キャラクターID.</param>
	public int getCharacterIndex(CharacterDataManager.CharacterID characterID)
	{
		if (_scene == null)
		{
			// Without a scene there is nothing to look up, so the method returns
			// INVALID_PLAYER_INDEX (-1).
			return INVALID_PLAYER_INDEX;
		}
		return _scene.getCharacterIndex(characterID);
	}

	//--------------------------------------------------------------
	// Event
	/// <summary>
	/// ユーティリティボタン０番操作決定.
	/// </summary>
	public void onInputUtility01()
	{
		if (_isGotoBattle || isOpenForciblyAsSetSidewaysDialog())
		{
			return;
		}
	}

	//--------------------------------------------------------------
	// other
	/// <summary>
	/// プレイヤー番号からデフォルト名を返す.
	/// </summary>
	/// <param name="playerIndex">プレイヤーのインデックス</param>
	/// <param name="isCOM">COMかどうか</param>
	/// <returns>デフォルト名</returns>
	public string getDefaultName(int playerIndex, bool isCOM)
	{
		// An index outside DISP_PLAYER_INDEX_LOCALE_KEYS, including negative values such as
		// INVALID_PLAYER_INDEX, returns an empty name instead of throwing.
		if (! ArrayExtension.isValidIndex(BattleDef.DISP_PLAYER_INDEX_LOCALE_KEYS, playerIndex))
		{
			return string.Empty;
		}

		// 表示プレイヤーインデックスから固定のキー取得.
		LocaleManager localeMgr = SingletonBase<LocaleManager>.getInstance();
		string name = localeMgr.tbl.getLocaleDataVal(BattleDef.DISP_PLAYER_INDEX_LOCALE_KEYS[playerIndex]);

		if (isCOM)
		{
			// COM　なら 名前の後ろに付けて返す.
			name += COM_NAME_INTERFIX + localeMgr.tbl.getLocaleDataVal(COM_LOCALE_KEY);
		}

		return name;
	}
	
	//--------------------------------------------------------------
	// MonoBehaviour
	/// <summary>
	/// 更新.
	/// </summary>
	private void Update()
	{
		// 経過時間が無ければ抜ける.
		if (_elapsedTime <= 0f || _baseGrayTransform == null)
		{
			// The countdown is not decremented while the transform is missing, so a resize that
			// was started stays pending.
			return;
		}

		// 時間経過.
		_elapsedTime -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

		// 経過時間が無くなったら期限切れ.
		if (_elapsedTime <= 0f)
		{
			_elapsedTime = 0f;
			// When the countdown runs out the height snaps exactly to the target, which removes
			// any gap left by easing from the current size.
			setGrayHeight(_targetHeight);
		}
		else
		{
			// 時間を考慮して現在の大きさを算出する.
			float curSizeY	= _baseGrayTransform.sizeDelta.y;
			// The lerp starts from the current height, not from the height when the animation
			// began, so each frame closes a growing share of the remaining gap. For example, with
			// 100 going to 300 and frames of 0.05 s: t = 0.25 gives 150, then t = 0.5 gives 225,
			// then t = 0.75 gives about 281, and the next frame snaps to 300.
			float sizeY		= Mathf.Lerp(curSizeY, _targetHeight, (CHANGE_TIME - _elapsedTime) / CHANGE_TIME);
			setGrayHeight(sizeY);
		}
	}

	/// <summary>
	/// グレイの表示サイズ設定.
	/// </summary>
	/// <param name="height">高さ.</param>
	private void setGrayHeight(float height)
	{
		if (_baseGrayTransform == null)
		{
			return;
		}
		// Only the y component of sizeDelta is replaced, so the width of the gray area is kept.
		Vector2 newSize = _baseGrayTransform.sizeDelta;
		newSize.y = height;
		_baseGrayTransform.sizeDelta = newSize;
	}
}
