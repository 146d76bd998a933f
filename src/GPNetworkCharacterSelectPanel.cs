/*
 * Runs the network character-select screen. A state machine built in Awake drives the flow: main
 * routes pad input from each joined controller to its slot, allFix waits for a submit or cancel
 * once every slot is fixed, and dialog holds until the UI reports no open dialog. Local station
 * players are attached by connectStationPlayers, which fills controlViewers (controller → display
 * slot), controlIndices (slot → controller) and isJoins. Remote players join through
 * connectNetworkPlayer with no controller, and disconnect/reset undo these mappings. Emblem
 * colouring and a slide animation of blue-team panels are layered on top; the slide needs
 * setPanelPositions to record targets before startSwitchAnimation runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// GP[ネットワーク]キャラ選択パネル.
/// </summary>
public partial class GPNetworkCharacterSelectPanel :
	AbstractGPCharacterSelectPanel,
	GPNetworkCharacterSelectInfo.IEntryExitCharacterSelectListener,
	UIAnimationEvent.IUIAnimationEventListener
{
	/** ステート識別用構造体. */
	private struct State
	{
		/// <summary>
		/// Each field holds the id that fsm.add returns in Awake, and is set only there.
		/// </summary>
		public int CLOSE;
		public int OPEN;
		public int MAIN;
		public int All_FIX;
		public int GO_TO_BATTLE;
		public int DIALOG;
	}

	/// <summary>
	/// Mutable struct field, so Awake can assign its members one by one.
	/// </summary>
	private GPNetworkCharacterSelectPanel.State STATE;

	/** キャラ移動時のスキップ数. */
	private const int SKIP_COUNT = 3;

	/// <summary> NETワーク反映用のコントローラ. </summary>
	private static readonly int[] NET_CONTROLLERS = new int[] { 0, 1, 2 };

	/// <summary> 無効なキャラクタセレクトの位置インデックス. </summary>
	public const int INVALID_POSITION_INDEX = -1;
	/// <summary> 無効なキャラクタセレクトパネルインデックス. </summary>
	public const int INVALID_PANEL_INDEX = -1;

	/// <summary> ホスト部屋ベースの値. </summary>
	private const int HOST_BATTLE_SETTING = 397;
	/// <summary> クライアント部屋ベースの値. </summary>
	private const int CLIENT_BATTLE_SETTING = 202;

	/// <summary> 上パネルを示すインデックス. </summary>
	private const int UPPER_TEAM_INDEX = 0;

	/** アニメーション時間. */
	private const float ANIMATION_TIME = 0.5f;

	/** UI参照. */
	[SerializeField]
	private AbstractGPNetworkReadyUI _ui = null;

	/** ホスト準備完了アイコン. */
	[SerializeField]
	private GameObject[] _hostIcons = null;

	/** 各コントローラの使用ボタン名文字列. */
	[SerializeField]
	private LocaleString[] _utilButtonTexts = null;

	/** アップパネルのアニメーションイベント. */
	[SerializeField]
	private UIAnimationEvent _upperTeamAnimationEvent = null;

	/** レイアウトコンポーネント. */
	[SerializeField]
	private LayoutGroup _layout = null;

	/** 招待ボタン. */
	[SerializeField]
	private GameObject _inviteButton = null;

	/** キャラ選択シーンで使用するエンブレムインデックス. */
	private EmblemDataManager.EmblemID[] _teamEmblemindices =
		new EmblemDataManager.EmblemID[]
		{
		    EmblemDataManager.EmblemID.INVALID_ID,
		    EmblemDataManager.EmblemID.INVALID_ID,
		};

	// 設定中フラグ
	private bool _isSetting = false;
	/// <summary>
	/// Toggled by animation events; while true, blue-team emblems show OVERRIDE_EMBLEM_COLOR
	/// instead of the team colour.
	/// </summary>
	private bool _isOverrideEmblemColor = false;
	/// <summary>
	/// Last team colour computed for a blue-team slot in setEmblemColor; it is restored when the
	/// override is switched off. Before that it is the default Color32.
	/// </summary>
	private Color32 _upperTeamEmblemColor;

	/** 変更前のポジション. */
	private Vector3[] _panelPositions = new Vector3[3];

	/** 入れ替え用パラメータ. */
	private GPNetworkCharacterSelectPanel.SwitchParameter[] _switchParameters;

	/** アニメーション用タイマー. */
	private float _animationTimer;

	/// <summary>
	/// キャラ選択設定フラグ.
	/// </summary>
	public bool isSetting
	{
		// While true, connectStationPlayers and reset return at once; show clears it.
		set { _isSetting = value; }
		get { return _isSetting; }
	}

	/// <summary>
	/// キャラ移動アニメーション中.
	/// </summary>
	public bool isPanelAnimation
	{
		// The timer is set to ANIMATION_TIME by startSwitchAnimation and counted down in
		// updateAnimation.
		get { return (0f < _animationTimer); }
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	public override void init(IIconSpriteController spriteController, IHandle cassetHdl)
	{
		// 基底.
		base.init(spriteController, cassetHdl);

		// キャラスロット.
		for (int i = 0, max = getCharacterDataLength(); i < max; ++i)
		{
			// Only network-variant info objects get listener wiring; other slots are skipped.
			GPNetworkCharacterSelectInfo info = getCharacterInfo(i) as GPNetworkCharacterSelectInfo;
			if (info == null)
			{
				continue;
			}

			// Registers this panel to be notified when the slot exits character select.
			info.registerExitCharacterSelectListener(this);
			info.disableEnageWait();
		}

		// アップパネルのアニメーションイベント.
		if (_upperTeamAnimationEvent != null)
		{
			// Lets the upper panel's animation events reach onUIAnimationEvent.
			_upperTeamAnimationEvent.setListener(this);
		}

		// 招待ボタンを非表示.
		if (_inviteButton != null)
		{
			_inviteButton.SetActive(false);
		}

		// 最上部パネルのボタン使用文字列参照.
		if (_utilButtonTexts != null)
		{
			// Looks up the util button text by absolute scene path and stores it in slot 1, so
			// setHostIcon relabels it too. If the object is not found, the serialized entry stays.
			// The array must have at least two elements.
			GameObject utilButtonTextObj = GameObject.Find(
				"/GPInternetReady/UIRoot/Canvas/Panels/UtileButtonPanel/Button/Text");
			if (utilButtonTextObj != null)
			{
				_utilButtonTexts[1] = utilButtonTextObj.GetComponent<LocaleString>();
			}
		}
	}

	/// <summary>
	/// 表示.
	/// </summary>
	public override void show(PanelButtonSelector prevPanel)
	{
		// 基底クラス.
		base.show(prevPanel);

		// サブタイトル名.
		setCaption(STR_PLAYER_NAME_TYPE.PLAYER_NUMBER);

		// ダイアログ表示中.
		if (_ui != null && _ui.isOpenAnyDialog)
		{
			// If a dialog is already open, go straight to DIALOG so main does not process input
			// underneath it. execDialog returns to MAIN once the dialog closes.
			fsm.setState(this.STATE.DIALOG);
		}

		_isSetting = false;
	}

	/// <summary>
	/// ステーションプレイヤー接続.
	/// </summary>
	public void connectStationPlayers(int[] displayIndices, MoveSceneParam.CharacterParam[] charaParams)
	{
		// Ignored while isSetting is true.
		if (_isSetting)
		{
			// 初期化中は無視.
			return;
		}

		// padIndex indexes displayIndices and NET_CONTROLLERS maps it to a controller. Example:
		// displayIndices {0,2,-1} joins controller 0 to slot 0 and controller 1 to slot 2, and
		// skips controller 2.
		for (int padIndex = 0; padIndex < GPNetworkCharacterSelectPanel.NET_CONTROLLERS.Length; padIndex++)
		{
			int controlIndex = GPNetworkCharacterSelectPanel.NET_CONTROLLERS[padIndex];
			if (!this.controlViewers.isValidIndex(controlIndex))
			{
				continue;
			}

			// 表示位置.
			int displayIndex = INVALID_POSITION_INDEX;
			if (displayIndices != null && displayIndices.isValidIndex(padIndex))
			{
				displayIndex = displayIndices[padIndex];
			}
			if (displayIndex == INVALID_POSITION_INDEX)
			{
				// 表示位置がない場合は表示しない.
				continue;
			}

			// If the slot has no info object, the mappings below are still recorded.
			AbstractGPCharacterSelectInfo info = getCharacterInfo(displayIndex);
			if (info != null)
			{
				// A slot that has already joined is skipped entirely, so its mappings stay as they
				// were.
				if (info.isJoin)
				{
					// 既に参加済みは無視.
					continue;
				}

				// 参加.
				info.requestJoin();
				// charaParams is indexed by controller and must hold an entry for every controller
				// that joins.
				info.padIndex = controlIndex;

				// 初期パラメータ設定.
				setInitCharacterInfo(info, charaParams[controlIndex], displayIndex);
			}

			// Keeps the two maps inverse: controlViewers is controller → slot and controlIndices
			// is slot → controller.
			this.controlViewers[controlIndex] = displayIndex;
			if (this.controlIndices.isValidIndex(displayIndex))
			{
				this.controlIndices[displayIndex] = controlIndex;
			}

			if (this.isJoins.isValidIndex(controlIndex))
			{
				this.isJoins[controlIndex] = true;
			}
		}
	}

	/// <summary>
	/// ステーションプレイヤーのキャラクタかどうか.
	/// </summary>
	public bool isStationCharacter(int displayIndex)
	{
		// Linear scan over controllers. Passing -1 returns true whenever some controller is
		// unmapped, because unmapped entries hold -1.
		for (int i = 0; i < controlViewers.Length; i++)
		{
			if (controlViewers[i] == displayIndex)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// 初期キャラクタ情報の設定.
	/// </summary>
	public void setInitCharacterInfo(
		AbstractGPCharacterSelectInfo characterInfo,
		MoveSceneParam.CharacterParam param,
		int displayIndex)
	{
		CharacterDataManager charManager = SingletonBase<CharacterDataManager>.getInstance();

		// 変数用意.
		CharacterDataManager.CharacterID id = param.characterId;
		CharacterDataManager.TopKnotID topKnotId = param.topKnotId;
		int statusId = param.statusId;

		// ビルトインしか現状ないので内部的にチェック.
		if (id == CharacterDataManager.CharacterID.INVALID_ID)
		{
			// Fallback when the param has no character. Slots pair into teams of two and the
			// character cycles over three. Example: displayIndex 5 gives num 2 and character 2;
			// displayIndex 6 gives num 3 and character 0.
			id.contentType = CharacterInfoTypedef.CONTENT_TYPE.BUILTIN;
			int num = displayIndex / 2; // 1チーム2キャラ.
			id.characterId = (byte)(num % 3); // 3キャラ前提.
		}

		// ビルトインしか現状ないので内部的にチェック.
		if (topKnotId == CharacterDataManager.TopKnotID.INVALID_ID)
		{
			// Fallback topknot is built-in id 0.
			topKnotId.contentType = TopKnotInfoTypedef.CONTENT_TYPE.BUILTIN;
			topKnotId.topKnotId = 0;
		}

		// Stays 0 when the status id is unknown or has no cassette data.
		int statusInfoId = 0;
		if (charManager.isExistByStatusId(statusId))
		{
			CassetteInfoDataTable.CassetteInfoData data = charManager.getCassetteData(statusId);
			if (data != null)
			{
				statusInfoId = data.id; // id = インデックス.
			}
		}

		// トップナットをデフォルトに
		GPCharacterSelectViewer viewer = getCharacterViewer(displayIndex);
		// viewer is used without a null check here, so displayIndex must name an existing viewer.
		viewer.setDefaultTopknot();

		setUsedTopknot(displayIndex, CharacterDataManager.DEFAULT_ACCESSORY_ID);

		// Resolved through _ui by getCharacterIndex, which gives -1 when there is no UI.
		int characterIndex = 0;

		// ビルトインしか現状ないので内部的にチェック.
		characterIndex = this.getCharacterIndex(id);

		// キャラクタ情報.
		characterInfo.setCharacter(characterIndex);
		characterInfo.setTopknot(topKnotId);
		characterInfo.setCassette(statusInfoId);
	}

	/// <summary>
	/// ネットワークプレイヤー接続.
	/// </summary>
	public void connectNetworkPlayer(int displayIndex)
	{
		// Remote players get padIndex -1, and no controller maps to their slot, so execMain never
		// feeds them local input.
		AbstractGPCharacterSelectInfo characterInfo = getCharacterInfo(displayIndex);
		if (characterInfo != null)
		{
			if (characterInfo.isJoin)
			{
				// 既に参加済みは無視.
				return;
			}

			// 参加.
			characterInfo.requestJoin();
			characterInfo.padIndex = -1;
		}

		// The viewer shows the ready model at once, unlike station players, who start in the
		// selecting look.
		GPCharacterSelectViewer viewer = getCharacterViewer(displayIndex);
		if (viewer != null)
		{
			// トップナットをデフォルトに
			viewer.setDefaultTopknot();

			// 準備完了モデル.
			viewer.setActiveReadyObject(true);

			// 非準備完了モデル.
			viewer.setActiveSelectingObject(false);
		}
	}

	/// <summary>
	/// ステーションプレイヤー切断.
	/// </summary>
	public void disconnectStationPlayers()
	{
		// Clears the slot of each controller, then removes the mappings only for controllers that
		// had joined. controlIndices is cleared wholesale afterwards.
		for (int pad = 0; pad < controlViewers.Length; pad++)
		{
			disconnectPlayer(controlViewers[pad]);

			if (!this.isJoins.isValidIndex(pad) || !this.isJoins[pad])
			{
				continue;
			}

			this.isJoins[pad] = false;
			this.controlViewers[pad] = INVALID_POSITION_INDEX;
		}

		for (int i = 0; i < controlIndices.Length; i++)
		{
			controlIndices[i] = INVALID_PANEL_INDEX;
		}
	}

	/// <summary>
	/// プレイヤー切断.
	/// </summary>
	public void disconnectPlayer(int displayIndex)
	{
		// Reverses a join: resets state, clears the join flag and submit visuals, swaps the ready
		// model back to selecting, and clears selected parameters.
		AbstractGPCharacterSelectInfo characterInfo = getCharacterInfo(displayIndex);
		if (characterInfo != null)
		{
			characterInfo.resetState();
		}

		// キャラ情報のリセット.
		setCharacterJoinState(displayIndex, false);

		// キャラ選択の決定.
		setSubmitObjectsActive(displayIndex, false);

		GPCharacterSelectViewer viewer = getCharacterViewer(displayIndex);
		if (viewer != null)
		{
			viewer.setActiveReadyObject(false);
			viewer.setActiveSelectingObject(true);
		}

		resetSelectedParamater(displayIndex);
	}

	/// <summary>
	/// ホストアイコンの設定.
	/// </summary>
	public void setHostIcon(int hostIndex)
	{
		// An index outside _hostIcons leaves all icons and texts unchanged.
		if (_hostIcons == null || _hostIcons.isValidIndex(hostIndex) == false)
		{
			return;
		}

		// 非表示.
		for (int i = 0; i < _hostIcons.Length; i++)
		{
			// Hides every icon first, so only the host's icon stays on.
			GameObject slot = _hostIcons[i];
			if (slot == null)
			{
				continue;
			}

			slot.SetActive(false);
		}

		// ホスト表示.
		GameObject target = _hostIcons[hostIndex];
		// A missing icon also skips the text update below.
		if (target == null)
		{
			return;
		}

		target.SetActive(true);

		// 表示する文字.
		int setting;
		// The host text is used when the host slot is the one controller 0 occupies; otherwise the
		// client text is used.
		if (hostIndex == controlViewers[UPPER_TEAM_INDEX])
		{
			setting = HOST_BATTLE_SETTING;
		}
		else
		{
			setting = CLIENT_BATTLE_SETTING;
		}

		// ボタン使用文字列設定.
		if (_utilButtonTexts != null)
		{
			for (int i = 0; i < _utilButtonTexts.Length; i++)
			{
				LocaleString utilButtonText = _utilButtonTexts[i];
				if (utilButtonText == null)
				{
					continue;
				}

				utilButtonText.setLocaleString(setting);
			}
		}
	}

	/// <summary>
	/// リセット.
	/// </summary>
	public override void reset()
	{
		// ネスト防止.
		if (this._isSetting)
		{
			// Skipped while isSetting is true.
			return;
		}

		// パラメータ類のリセット.
		resetParameters();
		// Unmaps every controller before the slots are disconnected.
		for (int pad = 0; pad < controlViewers.Length; pad++)
		{
			controlViewers[pad] = INVALID_POSITION_INDEX;
		}

		// スロット.
		for (int i = 0; i < getCharacterViewersLength(); ++i)
		{
			disconnectPlayer(i);
		}

		// キャラクタシート.
		for (int i = 0; i < maxPlayerCount; ++i)
		{
			// resetPlayerInfo may return a different display index; character i is then marked as
			// used at that slot.
			int characterIndex = i;
			int displayIndex = characterIndex;

			displayIndex = resetPlayerInfo(i, displayIndex, true);
			setUsedCharacter(characterIndex, displayIndex);
			setEmblemIcon(characterIndex);

			AbstractGPCharacterSelectInfo characterInfo = getCharacterInfo(i);
			if (characterInfo == null)
			{
				continue;
			}

			characterInfo.resetState();

			setSubmitObjectsActive(i, false);
		}

		// キャラクタシート.
		int characterInfoMax = getCharacterInfosLength();
		// Slots beyond maxPlayerCount are hidden as well as reset.
		for (int i = this.maxPlayerCount; i < characterInfoMax; ++i)
		{
			AbstractGPCharacterSelectInfo characterInfo = getCharacterInfo(i);
			if (characterInfo == null)
			{
				continue;
			}

			characterInfo.gameObject.SetActive(false);
			characterInfo.resetState();

			setSubmitObjectsActive(i, false);
		}
	}

	/// <summary>
	/// パラメータのリセット.
	/// </summary>
	protected override void resetParameters()
	{
		// Clearing the cache makes the next setEmblemIcon for each team reapply, even with the
		// same id.
		base.resetParameters();

		for (int i = 0; i < _teamEmblemindices.Length; i++)
		{
			_teamEmblemindices[i] = EmblemDataManager.EmblemID.INVALID_ID;
		}
	}

	/// <summary>
	/// エンブレムアイコンの設定.
	/// </summary>
	public void setEmblemIcon(MoveSceneParam.GPTeamParam.TEAM_TYPE team, EmblemDataManager.EmblemID emblemId)
	{
		// Skips when the team already shows this emblem id. An index outside the cache falls
		// through to the TEAM_COLORS check.
		int index = (int)team;
		if (_teamEmblemindices.isValidIndex(index)
			&& _teamEmblemindices[index] == emblemId)
		{
			return;
		}

		int[] teamViewers = getTeamViewerIndices(team);
		if (teamViewers == null || BattleDef.TEAM_COLORS.isValidIndex(index) == false)
		{
			return;
		}

		Color32 emblemColor = BattleDef.TEAM_COLORS[index];
		emblemColor.a = 144; // 0x90

		EmblemDataManager emblemManager = SingletonBase<EmblemDataManager>.getInstance();
		// One sprite is fetched and shared by every slot of the team; colour is set per slot by
		// setEmblemColor.
		Sprite emblemIcon = emblemManager.getEmblemIcon(emblemId, EmblemDataManager.EMBLEM_TYPE.NORMAL);

		for (int i = 0; i < teamViewers.Length; i++)
		{
			int displayIndex = teamViewers[i];

			Image emblem = getEmblem(displayIndex);
			if (emblem == null)
			{
				continue;
			}

			// エンブレム情報を設定.
			emblem.sprite = emblemIcon;

			// エンブレムカラーを設定.
			setEmblemColor(displayIndex, team);
		}

		_teamEmblemindices[index] = emblemId;
	}

	/// <summary>
	/// キャラ選択終了.
	/// </summary>
	public void onExitCharacterSelect()
	{
		// Opens the exit-room dialog and holds in DIALOG until the UI reports no dialog open.
		_ui.showExitRoomDialog();

		fsm.setState(this.STATE.DIALOG);
	}

	/// <summary>
	/// 誰かが決定.
	/// </summary>
	public void onFix(int padIndex)
	{
		// 上パネルのキャラが決定したら非表示.
		if (padIndex != GPNetworkCharacterSelectPanel.UPPER_TEAM_INDEX || _ui == null)
		{
			return;
		}

		_ui.hideUtileButtonPanel();
	}

	/// <summary>
	/// 誰かが解除.
	/// </summary>
	public void onUnFix(int padIndex)
	{
		// 上パネルのキャラが解除したら表示.
		if (padIndex != GPNetworkCharacterSelectPanel.UPPER_TEAM_INDEX || _ui == null)
		{
			return;
		}

		_ui.showUtileButtonPanel();
	}

	/// <summary>
	/// 戦闘へ.
	/// </summary>
	public void setGotoBattle()
	{
		// Lets outside code force the state; GO_TO_BATTLE has no handlers, so the panel then stops
		// reacting.
		fsm.setState(this.STATE.GO_TO_BATTLE);
	}

	/// <summary>
	/// 全員設定.
	/// </summary>
	public void setAllFix()
	{
		fsm.setState(this.STATE.All_FIX);
	}

	/// <summary>
	/// ネット品質表示.
	/// </summary>
	public void setDispNetQuality(int displayIndex, bool isActive, NetworkManager.QUALITY quality = NetworkManager.QUALITY.NONE)
	{
		GPCharacterSelectViewer viewer =
			getCharacterViewer(displayIndex);
		if (viewer == null)
		{
			return;
		}

		if (isActive == false)
		{
			// Hides the quality display; quality is ignored in this case.
			viewer.setActiveNetQuality(false);
			return;
		}

		viewer.setNetQuality(quality);
	}

	/// <summary>
	/// リーグ名表示.
	/// </summary>
	public void setLeagueName(int displayIndex, string leagueName)
	{
		GPCharacterSelectViewer viewer =
			getCharacterViewer(displayIndex);
		// League names are ignored until the viewer has initialized.
		if (viewer == null
			|| viewer.isInit == false)
		{
			return;
		}

		viewer.setLeagueName(leagueName);
	}

	/// <summary>
	/// UIアニメーションイベント通知リスナー.
	/// </summary>
	public void onUIAnimationEvent(string eventKey, UIAnimationEvent sender)
	{
		if (sender == null)
		{
			return;
		}

		// Keys come from animation events; unknown keys are ignored.
		switch (eventKey)
		{
		case "OverrideEmblemColorEnable":
			setOverrideEmblemColorActive(true);
			break;
		case "OverrideEmblemColorDisable":
			setOverrideEmblemColorActive(false);
			break;
		}
	}

	/// <summary>
	/// レイアウトの設定.
	/// </summary>
	public void setLayout()
	{
		if (_layout == null)
		{
			return;
		}

		// Forces an immediate layout pass, horizontal first, then vertical.
		_layout.SetLayoutHorizontal();
		_layout.SetLayoutVertical();
	}

	/// <summary>
	/// (ワールド)ポジションの設定.
	/// </summary>
	public void setPanelPositions()
	{
		// Records the resting local position of each blue-team slot, keyed by position index. Call
		// this before startSwitchAnimation, while the panels are not moving.
		for (int i = 0; i < _panelPositions.Length; i++)
		{
			if (!AbstractGPCharacterSelectPanel.BLUE_TEAM_VIEWER_INDICES.isValidIndex(i))
			{
				continue;
			}

			int displayIndex = AbstractGPCharacterSelectPanel.BLUE_TEAM_VIEWER_INDICES[i];
			AbstractGPCharacterSelectInfo characterInfo = getCharacterInfo(displayIndex);
			if (characterInfo == null)
			{
				continue;
			}

			_panelPositions[i] = characterInfo.transform.localPosition;
		}
	}

	/// <summary>
	/// パネルカーソル移動アニメーションの開始.
	/// </summary>
	public void startSwitchAnimation(GPNetworkCharacterSelectPanel.SwitchParameter[] parameters)
	{
		// A null array leaves any running animation untouched.
		if (parameters == null)
		{
			return;
		}

		// アニメーションを開始.
		_animationTimer = ANIMATION_TIME;

		// アニメーションパラメータを取得.
		_switchParameters = parameters;
	}

	/// <summary>
	/// 指定位置に補間移動させる.
	/// </summary>
	private void updateAnimation()
	{
		// A timer of exactly 0 still passes, so the loop stops only once the timer goes negative.
		if (_animationTimer < 0f || _switchParameters == null)
		{
			return;
		}

		// アニメーション時間をつめる.
		_animationTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

		// キャラパネルを移動.
		for (int i = 0; i < _switchParameters.Length; i++)
		{
			GPNetworkCharacterSelectPanel.SwitchParameter switchParam = _switchParameters[i];
			// Entries with an unset panel, unset position, or a position outside _panelPositions
			// are skipped.
			if (switchParam.targetPositionIdx == INVALID_POSITION_INDEX
				|| switchParam.targetPanelIdx == INVALID_PANEL_INDEX
				|| _panelPositions.isValidIndex(switchParam.targetPositionIdx) == false)
			{
				continue;
			}

			AbstractGPCharacterSelectInfo characterInfo = getCharacterInfo(switchParam.targetPanelIdx);
			if (characterInfo == null)
			{
				continue;
			}

			// Lerp starts from the current position, with t = (0.5 − timer)/0.5. Example: timer
			// 0.4 gives t 0.2, which closes 20% of the remaining gap. The motion eases out, and
			// once the timer reaches 0 or below, t clamps to 1 and the panel lands on the target.
			Vector3 targetPosition = _panelPositions[switchParam.targetPositionIdx];

			// 補間位置を設定.
			Vector3 position = Vector3.Lerp(
				characterInfo.transform.localPosition,
				targetPosition,
				(GPNetworkCharacterSelectPanel.ANIMATION_TIME - _animationTimer) / GPNetworkCharacterSelectPanel.ANIMATION_TIME);

			characterInfo.transform.localPosition = position;
		}
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	protected override void Awake()
	{
		// ステート初期化.
		// 共通部分がUpdate()にあるので、Update()外でexecute()を実行する.
		this.fsm.init(6);

		// fsm.init(6) sizes the machine for the six states added here; each add returns the id
		// stored in STATE.
		this.STATE.CLOSE = this.fsm.add(
			new FsmState("close"));

		this.STATE.OPEN = this.fsm.add(
			new FsmState(
				"open",
				this.entryOpen,
				this.execOpen,
				this.exitOpen));

		this.STATE.MAIN = this.fsm.add(
			new FsmState(
				"main",
				this.entryMain,
				this.execMain));

		this.STATE.All_FIX = this.fsm.add(
			new FsmState(
				"allFix",
				this.entryAllFix,
				this.execAllFix,
				this.exitAllFix));

		this.STATE.GO_TO_BATTLE = this.fsm.add(
			new FsmState("goToBattle"));

		this.STATE.DIALOG = this.fsm.add(
			new FsmState(
				"dialog",
				null,
				this.execDialog));

		this.fsm.execute();
	}

	/// <summary>
	/// パフォーマンス上のキーになるので注意して作業すること.
	/// </summary>
	protected override void Update()
	{
		// 基底.
		base.Update();

		// 移動アニメーション.
		updateAnimation();
	}

	/// <summary>
	/// メイン開始.
	/// </summary>
	private void entryMain(FsmSystem fsm)
	{
	}

	/// <summary>
	/// メイン.
	/// </summary>
	private FsmSystem.ACTION execMain(FsmSystem fsm)
	{
		// The dialog check comes first, so no pad input is handled while a dialog is open.
		if (_ui != null && _ui.isOpenAnyDialog)
		{
			fsm.setState(this.STATE.DIALOG);
			return FsmSystem.ACTION.END;
		}

		// Once every slot is fixed, the state moves to All_FIX before any input this frame.
		if (isAllPlayerFix())
		{
			fsm.setState(this.STATE.All_FIX);
			return FsmSystem.ACTION.END;
		}

		for (int padIndex = 0; padIndex < GPNetworkCharacterSelectPanel.NET_CONTROLLERS.Length; padIndex++)
		{
			int controlIndex = GPNetworkCharacterSelectPanel.NET_CONTROLLERS[padIndex];
			// Only controllers that have joined and have a slot mapping are driven.
			if (!this.controlViewers.isValidIndex(controlIndex)
				|| !this.isJoins.isValidIndex(controlIndex)
				|| !this.isJoins[controlIndex])
			{
				continue;
			}

			int viewerIndex = this.controlViewers[controlIndex];
			AbstractGPCharacterSelectInfo info = getCharacterInfo(viewerIndex);
			if (info == null)
			{
				continue;
			}

			// Cursor input runs first. Tab L/R skip by ±3, and submit takes precedence over cancel
			// in the same frame.
			this.updateCursorInput(controlIndex, info);

			// 方向移動処理.
			if (UIUtility.isInputTabL(controlIndex))
			{
				info.requestSkip(-SKIP_COUNT);
			}
			else if (UIUtility.isInputTabR(controlIndex))
			{
				info.requestSkip(SKIP_COUNT);
			}

			if (UIUtility.isInputSubmit(controlIndex))
			{
				info.onSubmit();
			}
			else if (UIUtility.isInputCancel(controlIndex))
			{
				info.onCancel();
			}
		}
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// 全員設定中開始.
	/// </summary>
	private void entryAllFix(FsmSystem fsm)
	{
		// The next arrow shown here is hidden again by exitAllFix.
		if (_ui != null)
		{
			_ui.showAnimatedNextArrow();
		}
	}

	/// <summary>
	/// 全員設定中.
	/// </summary>
	private FsmSystem.ACTION execAllFix(FsmSystem fsm)
	{
		if (_ui != null && _ui.isOpenAnyDialog)
		{
			fsm.setState(this.STATE.DIALOG);
			return FsmSystem.ACTION.END;
		}

		// If any player un-fixes, the state drops back to MAIN, and exitAllFix clears go-next and
		// the arrows.
		if (isAllPlayerFix() == false)
		{
			fsm.setState(this.STATE.MAIN);
			return FsmSystem.ACTION.END;
		}

		// 先へ進むかのボタン判定中.
		if (isGoNextSetting())
		{
			// After a submit, setGoNext(true) is sent and the state stays in All_FIX; cancels that
			// frame are not checked.
			return FsmSystem.ACTION.END;
		}

		// 戻る処理.
		bool isAnyBackInput = false;
		for (int padIndex = 0; padIndex < GPNetworkCharacterSelectPanel.NET_CONTROLLERS.Length; padIndex++)
		{
			int controlIndex = GPNetworkCharacterSelectPanel.NET_CONTROLLERS[padIndex];
			if (!this.controlViewers.isValidIndex(controlIndex)
				|| !this.isJoins.isValidIndex(controlIndex)
				|| !this.isJoins[controlIndex])
			{
				continue;
			}

			int viewerIndex = this.controlViewers[controlIndex];
			AbstractGPCharacterSelectInfo info = getCharacterInfo(viewerIndex);
			if (info == null)
			{
				continue;
			}

			if (UIUtility.isInputCancel(controlIndex))
			{
				// キャンセル.
				info.onCancel();
				// Every cancelling player gets onCancel, and one cancel is enough to return to
				// MAIN.
				isAnyBackInput = true;
			}
		}

		if (isAnyBackInput)
		{
			fsm.setState(this.STATE.MAIN);
		}

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// 全員設定中終了.
	/// </summary>
	protected void exitAllFix(FsmSystem fsm)
	{
		if (_ui != null)
		{
			_ui.setGoNext(false);
			_ui.hideAllNextArrow();
		}
	}

	/// <summary>
	/// ダイアログ中.
	/// </summary>
	private FsmSystem.ACTION execDialog(FsmSystem fsm)
	{
		// Stays in DIALOG while the dialog is open; with no UI reference it never leaves.
		if (_ui != null && _ui.isOpenAnyDialog == false)
		{
			fsm.setState(this.STATE.MAIN);
		}

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// 進むどちらかの矢印ボタンが押されているかどうか.
	/// </summary>
	private bool isGoNextSetting()
	{
		// Scans the slot → controller map, so a submit from any mapped controller counts.
		for (int i = 0; i < this.controlIndices.Length; i++)
		{
			if (UIUtility.isInputSubmit(this.controlIndices[i]))
			{
				if (_ui != null)
				{
					_ui.playSubmitSE();
					_ui.setGoNext(true);
				}
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// キャラクターインデックス.
	/// </summary>
	protected override int getCharacterIndex(CharacterDataManager.CharacterID characterId)
	{
		// Returns -1 when there is no UI to resolve the id.
		if (_ui == null)
		{
			return -1;
		}

		return _ui.getCharacterIndex(characterId);
	}

	/// <summary>
	/// キャラクタ引継ぎパラメータの取得.
	/// </summary>
	protected override MoveSceneParam.CharacterParam getCharacterParams(int controlIndex)
	{
		GameSceneManager sceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		// A controller index outside the scene's list gives a default-constructed param.
		if (sceneManager.param.networkCharacterParams.isValidIndex(controlIndex) == false)
		{
			return new MoveSceneParam.CharacterParam();
		}

		return sceneManager.param.networkCharacterParams[controlIndex];
	}

	/// <summary>
	/// 全プレイヤー決定中かどうか.
	/// </summary>
	protected override bool isAllPlayerFix()
	{
		// Only the first maxPlayerCount slots count, and missing info objects are skipped; with
		// none present, this returns true.
		for (int i = 0; i < maxPlayerCount; ++i)
		{
			AbstractGPCharacterSelectInfo characterInfo = getCharacterInfo(i);
			if (characterInfo == null)
			{
				continue;
			}

			if (characterInfo.isFix == false)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// エンブレムカラーのオーバーライドの有効化.
	/// </summary>
	private void setOverrideEmblemColorActive(bool isActive)
	{
		_isOverrideEmblemColor = isActive;

		// Disabling restores the last blue-team colour recorded by setEmblemColor.
		Color32 overrideColor = (_isOverrideEmblemColor) ? EmblemDataManager.OVERRIDE_EMBLEM_COLOR : _upperTeamEmblemColor;

		int[] blueIndices = getTeamViewerIndices(MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE);
		if (blueIndices == null)
		{
			return;
		}

		for (int i = 0; i < blueIndices.Length; i++)
		{
			Image emblem = getEmblem(blueIndices[i]);
			if (emblem == null)
			{
				continue;
			}

			emblem.color = overrideColor;
		}
	}

	/// <summary>
	/// エンブレムカラーの設定.
	/// </summary>
	protected override void setEmblemColor(int displayIndex, MoveSceneParam.GPTeamParam.TEAM_TYPE team)
	{
		int index = (int)team;

		int[] blueIndices = getTeamViewerIndices(MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE);
		if (blueIndices == null || BattleDef.TEAM_COLORS.isValidIndex(index) == false)
		{
			return;
		}

		Image emblem = getEmblem(displayIndex);
		if (emblem == null)
		{
			return;
		}

		Color32 emblemColor = BattleDef.TEAM_COLORS[index];
		// Alpha 144 of 255, the same as in setEmblemIcon.
		emblemColor.a = 144; // 0x90

		// Only blue-team slots record _upperTeamEmblemColor and honour the override; other slots
		// always get the team colour.
		if (Array.IndexOf(blueIndices, displayIndex) >= 0)
		{
			_upperTeamEmblemColor = emblemColor;
			emblemColor = (_isOverrideEmblemColor) ? EmblemDataManager.OVERRIDE_EMBLEM_COLOR : emblemColor;
		}

		emblem.color = emblemColor;
	}

	/// <summary> 入れ替え用パラメータ. </summary>
	public struct SwitchParameter
	{
		/// <summary> 反映対象のパネルインデックス. </summary>
		public int targetPanelIdx;

		/// <summary> 反映対象の位置インデックス. </summary>
		public int targetPositionIdx;
	}
}
