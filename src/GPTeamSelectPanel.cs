/*
 * Runs the team-select panel of the versus setup screen, where up to six slots, each a
 * GPTeamSelector, are driven by the host controller (index 0) and by other connected controllers
 * that pick a team and fix it. Awake builds a state machine; MAIN polls the host first and then
 * each other controller every frame, ALL_FIX slides the selectors onto fixed anchors and lets the
 * host advance, and DIALOG waits for the sideways dialog to close. _controlIndices maps a display
 * slot to the controller steering it, and _isJoins marks which controllers play. init must run
 * before the panel opens, and close writes PLAYER, COM or NONE into the scene's character params.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/**
 * @brief バーサス準備画面　チームセレクトパネル
 */
public partial class GPTeamSelectPanel : PanelButtonSelector {
  //--------------------------------------------------
  // private struct
  //--------------------------------------------------
  #region 子クラス

  [Serializable]
  private struct FixTransformPair {
    public Transform blueTeamTransform;
    public Transform redTeamTransform;

    /// <summary>
    /// The first argument becomes the blue anchor and the second the red anchor.
    /// </summary>
    public FixTransformPair(Transform team1Transform, Transform team2Tramsform) {
      blueTeamTransform = team1Transform;
      redTeamTransform  = team2Tramsform;
    }
  }

  #endregion

  //--------------------------------------------------
  // private data
  //--------------------------------------------------
  private struct State {
    public int CLOSE;   // 閉じている状態
    public int OPEN;    // 開いている状態
    public int MAIN;    // 通常時
    public int All_FIX; // 全員がFixしている状態
    public int DIALOG;  // ダイアログ
  }
  /// <summary>
  /// Holds the ids returned by fsm.add in Awake; until Awake runs every field is 0.
  /// </summary>
  private State STATE;

  //--------------------------------------------------
  // 定数
  //--------------------------------------------------
  private const int HOST_INDEX = 0; // ホストのインデックス

  /// <summary>
  /// Length of the slide toward _targetPositions started by entryAllFix and exitAllFix, counted
  /// down in Update with TimeAdapter deltaTime.
  /// </summary>
  private const float MOVE_TIME = 0.1f; // 移動時間
  
  //--------------------------------------------------
  // serialize fields
  //--------------------------------------------------
  [SerializeField]
  private GPTeamSelector[]    _teamSelectors;   // チーム選択状態表示オブジェクト
  /// <summary>
  /// One pair per row. reset shows the first _maxPlayer / 2 pairs and hides the rest, and
  /// entryAllFix hands each team its anchors in order.
  /// </summary>
  [SerializeField]
  private FixTransformPair[]  _fixTransforms    = new FixTransformPair[3];  // Fixしたときの場所
  [SerializeField]
  private uGUITextCustom[]    _playerNames;     // プレイヤー名テキスト
  [SerializeField]
  private GameObject[]        _hostIcons;       // ホストのアイコン

  [SerializeField]
  private LayoutGroup _layout;
  [SerializeField]
  private CustomInputModule _inputModule;

  //--------------------------------------------------
  // private fields
  //--------------------------------------------------
  private GPOfflineReadyUI  _ui;              // 親UI

  /// <summary>
  /// Per-controller repeat delay for cursor moves, indexed by controller index rather than display
  /// slot.
  /// </summary>
  private float[]   _inputTimers  = new float[6];   // カーソル移動の入力を受け付けるまでの時間を管理する

  /// <summary>
  /// -1 means no controller steers the slot. HOST_INDEX can sit in a slot other than 0, because the
  /// host takes over free slots through setEmptyTeamSelector, vacateControl and setNextControlObj.
  /// </summary>
  private int[] _controlIndices = new int[6];  // 表示位置に対応するコントローラーのインデックス 要素のインデックスがチームの位置を表す
                                               // (0, 1, 2 | 3, 4, 5)としたとき、値がBlue Team(0, 1, 2)で管理するコントローラーはRed Team(3, 4, 5)の位置に表示されている場合がある
  private int _hostDispIndex;     // ホストの表示位置のインデックス

  /// <summary>
  /// Indexed by controller index; close turns each entry into PLAYER or COM for the matching
  /// character slot.
  /// </summary>
  private bool[] _isJoins = new bool[6]; // 参加状態

  /// <summary>
  /// Also sets each team's capacity: canSetSelectedTeam allows fewer than _maxPlayer / 2 other
  /// fixed members per team, so 6 gives 3 per side.
  /// </summary>
  private int _maxPlayer = 6;   // ゲーム参加可能最大人数

  /// <summary>
  /// Default positions are captured once, in entryAllFix, while the layout still places the
  /// selectors; reset clears the flag so they are captured again.
  /// </summary>
  private bool _isSetDefaultPos; // デフォルト位置を設定したかどうか
  /// <summary>
  /// Remaining tween time; Update moves the selectors only while this is above 0.
  /// </summary>
  private float _elapsedTime;    // 位置更新の経過時間
  private Vector3[] _defaultPositions = new Vector3[6]; // TeamSelectorのデフォルトのポジション
  private Vector3[] _targetPositions  = new Vector3[6]; // 位置更新で一時的に使用する目標ポジション

  /// <summary>
  /// Set only when ALL_FIX falls back to MAIN, so exitAllFix slides the selectors home only in that
  /// case.
  /// </summary>
  private bool _backFromAllFix; // 全Fix状態から戻ったか

  //--------------------------------------------------
  // public method
  //--------------------------------------------------
  public void init(GPOfflineReadyUI ui, int playerNum) {
    this._ui            = ui;
    // The host's home slot always starts at its own controller index 0.
    this._hostDispIndex = HOST_INDEX;
    this.reset(playerNum);
  }

  public void reset(int playerNum) {
    this._maxPlayer = playerNum;

    // Returns with _maxPlayer already updated when no selectors are assigned.
    if (this._teamSelectors == null) return;

    this.hideAllHostIcons();

    // C#は初期化されていない値が0になっているので初期化
    for (var i = 0; i < this._controlIndices.Length; ++i) this._controlIndices[i] = -1;
    for (var i = 0; i < this._isJoins      .Length; ++i) this._isJoins      [i] = false;

    // The LayoutGroup places the selectors again; entryAllFix turns it off so it cannot override
    // the tweened positions.
    if (this._layout != null) this._layout.enabled = true;
    this._isSetDefaultPos = false;

    // ここでTrue、Falseは設定しない
    // Activeまたは非Active化すると位置を記憶しなくなる
    // 初期状態でDialogをOpenしていて、マニュアルを開いたりすると
    // Activeまたは非Active化されるので注意
    
    this.setJoinState(false);

    if (this._fixTransforms == null) return;

    // Integer division: playerNum 4 shows pairs 0 and 1 and hides pair 2, and playerNum 5 also
    // shows two pairs.
    var halfOfPlayerArraySize = this._maxPlayer / 2;
    // Fix時の位置指定
    // 並べられている分Activeにして表示
    for (var i = 0; i < halfOfPlayerArraySize; ++i) {
      // Skips rows when fewer anchor pairs are assigned than half the player count.
      if (!this._fixTransforms.isValidIndex(i)) continue;

      var team1Transform = this._fixTransforms[i].blueTeamTransform;
      var team2Transform = this._fixTransforms[i].redTeamTransform;
      
      if (team1Transform != null) team1Transform.gameObject.SetActive(true);
      if (team2Transform != null) team2Transform.gameObject.SetActive(true);
    }

    // 余りは非Activeで隠しておく
    for (var i = halfOfPlayerArraySize; i < this._fixTransforms.Length; ++i) {
      var team1Transform = this._fixTransforms[i].blueTeamTransform;
      var team2Transform = this._fixTransforms[i].redTeamTransform;

      if (team1Transform != null) team1Transform.gameObject.SetActive(false);
      if (team2Transform != null) team2Transform.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Fills all six character slots: a slot below _maxPlayer becomes PLAYER if joined and COM if
  /// not, and any later slot becomes NONE. With _maxPlayer 4 and joins {0, 2}, the result is
  /// PLAYER, COM, PLAYER, COM, NONE, NONE.
  /// </summary>
  public override void close() {
    // シーンのパラメータセット
    {
      var cType = BattleDef.CONTROL_TYPE.NONE;
      var index = 0;
      var characterParams = GameSceneManager.getInstance().param.characterParams;
      // index carries on into the next loop, so the second loop starts where this one stopped.
      for (; index < 6 && index < this._maxPlayer; ++index) {
        if (this._isJoins[index]) cType = BattleDef.CONTROL_TYPE.PLAYER;
        else                      cType = BattleDef.CONTROL_TYPE.COM;

        characterParams[index].controlType = cType;
      }
      for (; index < 6; ++index) {
        characterParams[index].controlType = BattleDef.CONTROL_TYPE.NONE;
      }
    }

    // The params are written before base.close runs.
    base.close();
  }

  /// <summary>
  /// 参加状態を設定
  /// </summary>
  /// <param name="fromNextState">次ステップから戻ってきたかどうか</param>
  public void setJoinState(bool fromNextState) {
    // Clears every join flag so that only the slots handled below end up joined.
    for (var i = 0; i < this._isJoins.Length; ++i) {
      this._isJoins[i] = false;
    }

    // 参加状態を設定
    var index         = 0;
    var adapter       = InputAdapter.getInstance();
    var gameScnMgr    = GameSceneManager.getInstance();
    // Stops at whichever is smaller, the player limit or the number of selectors.
    for (; index < this._maxPlayer && index < this._teamSelectors.Length; ++index) {
      var selector = this._teamSelectors[index];
      if (selector == null) continue;

      selector.gameObject.SetActive(true);

      var teamIndex = -1;
      // Restores the team saved by setTeamInfo, or -1 when the saved params have no entry for this
      // slot.
      if (gameScnMgr.param.multiplayParam.playerParams.isValidIndex(index)) { // 前の状態にあったteam
        teamIndex = gameScnMgr.param.multiplayParam.playerParams[index].team;
      }

      // ホストかコントローラーがつながっているものをJoin
      if (index == HOST_INDEX || gameScnMgr.param.characterParams[index].controlType == BattleDef.CONTROL_TYPE.PLAYER && adapter.isConnected(index)) {
        // When coming back from the next step, the selector keeps its current team and fix state
        // and is not re-initialised.
        if (!fromNextState) {
          selector.init(this, index, teamIndex, true);
        }
        if (this._controlIndices.isValidIndex(index)) {
          this._controlIndices[index] = index;
        }

        if (index == HOST_INDEX && fromNextState) { // 最初の画面ではまだCharaSelectが表示されないため、CharaSelectから出戻った時のみ表示
          // With slot 0 left empty, IndexOf finds no host slot, and updateHostPlayer's cancel path
          // chooses a slot through setEmptyTeamSelector.
          this._controlIndices[index] = -1; // ホストがControllerIndices内で先に来ちゃうと、プレイヤーがJoinしてもホストが表示されなくなる問題を修正
        }

        this.join(index);
      }
      // 上記以外はUnjoin
      else {
        if (!fromNextState) {
          selector.init(this, index, teamIndex, false);
        }
        if (this._controlIndices.isValidIndex(index)) {
          this._controlIndices[index] = -1;
        }

        this.unJoin(index);
      }
    }
    // 残りは非表示
    for (; index < this._teamSelectors.Length; ++index) {
      // Slots beyond the player limit are hidden and unjoined, and on first entry they start with
      // team -1.
      var selector = this._teamSelectors[index];
      if (selector == null) continue;

      selector.gameObject.SetActive(false);

      if (!fromNextState) {
        selector.init(this, index, -1, false);
      }

      this.unJoin(index);
    }
  }

  /// <summary>
  /// Copies each selector's team into multiplayParam.playerParams by slot, where setJoinState reads
  /// it on the next entry.
  /// </summary>
  public void setTeamInfo() {
    if (this._teamSelectors == null) return;

    var gameScnMgr = GameSceneManager.getInstance();

    for (var i = 0; i < this._maxPlayer; ++i) {
      if (!this._teamSelectors.isValidIndex(i)) continue;
      if (this._teamSelectors[i] == null) continue;

      gameScnMgr.param.multiplayParam.playerParams[i].team = this._teamSelectors[i].getTeamIndex();
    }
  }

  /// <summary>
  /// 次に設定するコントローラーのオブジェクトの初期位置を探す
  /// </summary>
  public void setNextControlObj(int oldDispIndex) {
    // Acts only when the slot held the host's cursor. It moves the host to the first slot below
    // _maxPlayer that has no controller and is not fixed; if there is none, the host icons are
    // hidden.
    if (!this._controlIndices.isValidIndex(oldDispIndex)) return;

    if (this._controlIndices[oldDispIndex] != HOST_INDEX) return;

    this._controlIndices[oldDispIndex] = -1;

    for (var i = 0; i < this._maxPlayer; ++i) {
      if (i == oldDispIndex) continue;
      // Slots already steered by a controller are not offered to the host.
      if (this._controlIndices[i] != -1) continue;

      if (!this._teamSelectors.isValidIndex(i)) continue;
      var selector = this._teamSelectors[i];
      if (selector == null)     continue;
      if (selector.isFix)       continue;

      this._controlIndices[i] = HOST_INDEX;
      selector.setSelectState();

      return;
    }

    // 空いている場所が見つからなかったらホストのアイコンを隠す
    this.hideAllHostIcons();
  }

  /// <summary>
  /// キャンセルでUnselectした場合
  /// </summary>
  /// <param name="displayIndex"></param>
  public void onUnselect(int displayIndex) {
    // A non-host cancel frees the slot, unjoins that controller and gives the slot to the host if
    // the host has none. A host cancel on its home slot goes back to the previous screen, and
    // elsewhere the host moves to another fixed slot.
    if (!this._controlIndices.isValidIndex(displayIndex)) return;

    var controllerIndex = this._controlIndices[displayIndex];
    // The slot is freed before any branch, so every path below sees it as empty.
    this._controlIndices[displayIndex] = -1;
    if (controllerIndex != HOST_INDEX) {
      this.unJoin(controllerIndex);
    }

    // ホストなら前の画面への戻る処理をする
    var isHost = controllerIndex == HOST_INDEX;

    if (!isHost) {
      // Passes the display slot, so the host can take over exactly the slot just freed.
      this.vacateControl(displayIndex);
      return;
    }

    // 表示位置のインデックスがホストのいちならホストの前の画面への戻る処理をする
    if (this._hostDispIndex == displayIndex) {
      if (this._ui != null) {
        this._ui.onCancelTeamSelect();
      }

      return;
    }

    // ホストのチーム選択から一つ前の選択状態を探す
    this.setEmptyTeamSelector();
  }

  //--------------------------------------------------
  // protected and private
  //--------------------------------------------------
  protected override void Awake() {
    // ステートマシン初期化
    this.fsm.init(5);
    // ステートを作って登録
    this.STATE.CLOSE   = this.fsm.add(new FsmState("close",  null, null, null));
    // Each add returns the id stored in STATE; the five adds match the capacity of 5 given to
    // fsm.init.
    this.STATE.OPEN    = this.fsm.add(new FsmState("open",   this.entryOpen, this.execOpen, this.exitOpen));
    this.STATE.MAIN    = this.fsm.add(new FsmState("main",   this.entryMain, this.execMain, null));
    this.STATE.All_FIX = this.fsm.add(new FsmState("allFix", this.entryAllFix, this.execAllFix, this.exitAllFix));
    // DIALOG has only an exec callback, which polls until the dialog closes.
    this.STATE.DIALOG  = this.fsm.add(new FsmState("dialog", null, this.execDialog, null));

    this.fsm.execute();
  }

  protected override void Update() {
    // The base update runs first; the tween below runs only while _elapsedTime is above 0.
    base.Update();

    // 位置設定
    if (this._elapsedTime <= 0f) return;

    this._elapsedTime -= TimeAdapter.getInstance().deltaTime;
    // Clamping to 0 makes the last call use a lerp factor of 1, which snaps every selector onto
    // its target.
    if (this._elapsedTime <= 0f) {
      this._elapsedTime = 0f;
    }

    setTeamSelectorPositions();
  }

  /// <summary>
  /// チームセレクタの位置を設定
  /// </summary>
  private void setTeamSelectorPositions() {
    if (this._teamSelectors == null) return;

    for (var i = 0; i < this._teamSelectors.Length; ++i) {
      var selector = this._teamSelectors[i];
      if (selector == null) continue;

      // 目標値に向かって移動
      var pos   = selector.transform.position;
      // The factor grows from 0 to 1 and is applied to the current y each frame, so the motion
      // eases out. For example, MOVE_TIME 0.1 and 0.05 left gives 0.5, which closes half the
      // remaining gap. Only y changes.
      pos.y     = Mathf.Lerp(pos.y, this._targetPositions[i].y, (MOVE_TIME - this._elapsedTime) / MOVE_TIME);
      selector.transform.position = pos;      
    }
  }

  /// <summary>
  /// Mainステート開始
  /// </summary>
  private void entryMain(FsmSystem fsm) {
    // The next arrows shown by ALL_FIX are hidden again whenever MAIN starts.
    if (this._ui != null) {
      this._ui.hideAllNextArrow();
    }
  }

  /// <summary>
  /// Mainステートの更新
  /// </summary>
  private FsmSystem.ACTION execMain(FsmSystem fsm) {
    // Checks run in a fixed order each frame: dialog, all fixed, then host input, then the other
    // controllers. A state change ends the frame before any input is read.
    if (this.isOpenForciblyAsSetSidewaysDialog()) {
      fsm.setState(this.STATE.DIALOG);
      return FsmSystem.ACTION.END;
    }

    if (this.isAllPlayerFix()) {
      fsm.setState(this.STATE.All_FIX);
      return FsmSystem.ACTION.END;
    }

    if (this.execDispForciblyAsSetSidewaysDialog()) {
      return FsmSystem.ACTION.END;
    }

    // ホストの処理を優先的に見る
    bool isHostCancel = false;
    // The host is handled before the other controllers, so its submit or cancel in a frame takes
    // effect first.
    this.updateHostPlayer(out isHostCancel);

    // ホスト以外を見る
    for (var i = 0; i < this._maxPlayer; ++i) {
      // ホストはスキップ
      if (i == HOST_INDEX) continue;
      // Join状態を設定
      if (setJoinStateByController(i)) continue;

      // JoinしていなかったらSkip
      var dispIndex = Array.IndexOf(this._controlIndices, i);
      // Finds the first slot this controller steers; controllers that steer no slot are skipped.
      if (dispIndex < 0)  continue;
      if (!this._teamSelectors.isValidIndex(dispIndex)) continue;
      var selector = this._teamSelectors[dispIndex];
      if (selector == null) continue;

      // 問題なく処理できる場合は処理をする
      this.updateCursorInput(i, selector);

      // 決定かキャンセルを受け取る
      if (UIUtility.isInputSubmit(i) && !selector.isFix) {
        // Fixing is refused once the chosen team already has _maxPlayer / 2 fixed members.
        if (this.canSetSelectedTeam(i)) {
          onSubmit(selector);
        }
        // 登録できない場合は音を鳴らす
        else {
          // A buzzer plays when the team is full.
          UIUtility.playUISE("SE_sys_cmn_03");
        }
      }
      else if (UIUtility.isInputCancel(i)) {
        onCancel(selector);
      }
    }

    return FsmSystem.ACTION.END;
  }

  /// <summary>
  /// 全員Fix状態になった場合に呼ばれる　開始処理
  /// </summary>
  /// <param name="fsm"></param>
  private void entryAllFix(FsmSystem fsm) {
    // The layout is turned off so the tween alone positions the selectors until reset turns it
    // back on.
    if (this._layout != null) this._layout.enabled = false;

    // デフォルト位置を設定していない場合は設定する
    if (!this._isSetDefaultPos && this._defaultPositions != null) {
      // Captures the positions the layout produced, once, before any selector is moved.
      for (var i = 0; i < this._teamSelectors.Length; ++i) {
        var selector  = this._teamSelectors[i];
        if (selector == null) continue;

        if (this._defaultPositions.isValidIndex(i)) {
          this._defaultPositions[i] = selector.transform.position;
        }
      }

      this._isSetDefaultPos = true;
    }

    // ホストにメニューに進むアニメーション
    if (this._ui != null) {
      this._ui.showAnimatedNextArrow();
    }

    // Fix位置を設定
    var blueTeamFixIndex = 0;
    // Separate counters hand out anchors in slot order per team. Teams [0, 1, 0, 1] give slots 0
    // and 2 blue pairs 0 and 1, and slots 1 and 3 red pairs 0 and 1. Any other team value leaves
    // the old target unchanged.
    var redTeamFixIndex = 0;
    for (var i = 0; i < this._teamSelectors.Length; ++i) {
      var selector = this._teamSelectors[i];
      if (selector == null) continue;

      switch (selector.getTeamIndex()) {
        case 0:
          if (this._fixTransforms.isValidIndex(blueTeamFixIndex) && this._fixTransforms[blueTeamFixIndex].blueTeamTransform != null) {
            this._targetPositions[i] = this._fixTransforms[blueTeamFixIndex].blueTeamTransform.position;
            ++blueTeamFixIndex;
          }
          break;

        case 1:
          if (this._fixTransforms.isValidIndex(redTeamFixIndex) && this._fixTransforms[redTeamFixIndex].redTeamTransform != null) {
            this._targetPositions[i] = this._fixTransforms[redTeamFixIndex].redTeamTransform.position;
            ++redTeamFixIndex;
          }
          break;
      }
    }

    // Starts the slide; clearing the flag means exitAllFix will not slide back unless execAllFix
    // returns to MAIN.
    this._elapsedTime = MOVE_TIME;
    this._backFromAllFix = false;
  }

  /// <summary>
  /// 全員Fix状態になった場合に呼ばれる　更新処理
  /// </summary>
  /// <param name="fsm"></param>
  private FsmSystem.ACTION execAllFix(FsmSystem fsm) {
    if (this.isOpenForciblyAsSetSidewaysDialog()) {
      fsm.setState(this.STATE.DIALOG);
      return FsmSystem.ACTION.END;
    }
    if (this._teamSelectors == null) return FsmSystem.ACTION.END;

    // 全員Fix状態でなくなった場合はMainステートに戻る
    if (!this.isAllPlayerFix()) {
      // Losing the all-fixed condition, for example through a disconnect, also slides the
      // selectors back.
      this._backFromAllFix = true;
      fsm.setState(this.STATE.MAIN);
      return FsmSystem.ACTION.END;
    }

    if (this.execDispForciblyAsSetSidewaysDialog()) {
      return FsmSystem.ACTION.END;
    }

    // 進むか戻る処理の場合は処理を抜ける
    if (this.isGoNextSetting()) return FsmSystem.ACTION.END;

    // isGoNextSetting has already consumed the host's submit, so here the host can only cancel or
    // move the cursor.
    bool isPrevSetting = false;

    // ホストの処理
    this.updateHostPlayer(out isPrevSetting);

    // ホスト以外を見る
    for (var i = 0; i < this._maxPlayer; ++i) {
      // ホストはスキップ
      if (i == HOST_INDEX) continue;
      // Join状態を設定
      if (setJoinStateByController(i)) continue;

      // JoinしていなかったらSkip
      var dispIndex = System.Array.IndexOf(this._controlIndices, i);
      if (dispIndex < 0) continue;
      if (!this._teamSelectors.isValidIndex(dispIndex)) continue;
      var selector = this._teamSelectors[dispIndex];
      if (selector == null) continue;

      // キャンセル
      if (UIUtility.isInputCancel(i)) {
        onCancel(selector);
        // A cancel from any non-host controller sends the panel back to MAIN.
        isPrevSetting = true;
      }
    }

    // Mainステートに戻る処理
    if (isPrevSetting) {
      this._backFromAllFix = true;
      fsm.setState(this.STATE.MAIN);
    }

    return FsmSystem.ACTION.END;
  }

  /// <summary>
  /// 全員Fix状態になった場合に呼ばれる　終了処理
  /// </summary>
  /// <param name="fsm"></param>
  private void exitAllFix(FsmSystem fsm) {
    // Leaving toward DIALOG or toward the next screen keeps the selectors on their fix anchors.
    if (!this._backFromAllFix) return;
    if (this._defaultPositions == null) return;

    // デフォルト位置に戻す
    for (var i = 0; i < this._teamSelectors.Length; ++i) {
      if (!this._defaultPositions.isValidIndex(i)) continue;

      // Only the targets change here; the layout stays off until reset.
      this._targetPositions[i] = this._defaultPositions[i];
    }

    this._elapsedTime = MOVE_TIME;

    // ホストにメニューに進むアニメーションを止める
    if (this._ui != null) {
      this._ui.hideAllNextArrow();
    }
  }

  /// <summary>
  /// ダイアログを開いていて、閉じていない場合に呼ばれるステート
  /// </summary>
  /// <param name="fsm"></param>
  private FsmSystem.ACTION execDialog(FsmSystem fsm) {
    // Always returns to MAIN, which moves on to ALL_FIX next frame if everyone is still fixed.
    if (!this.isOpenForciblyAsSetSidewaysDialog()) {
      fsm.setState(this.STATE.MAIN);
    }

    return FsmSystem.ACTION.END;
  }

  /// <summary>
  /// Drives the host's cursor in whatever slot it occupies. With no slot, a cancel makes
  /// setEmptyTeamSelector give it one. isCancel reports any cancel to the caller.
  /// </summary>
  private void updateHostPlayer(out bool isCancel) {
    isCancel = false;

    // ホストが表示されているか確認する
    var dispIndex = System.Array.IndexOf(this._controlIndices, HOST_INDEX);
    if (dispIndex < 0) {
      // キャンセルされた場合は処理をする
      if (UIUtility.isInputCancel(HOST_INDEX)) {
        isCancel = true;
        this.setEmptyTeamSelector();

        UIUtility.playUISE("SE_sys_cmn_01");
      }
      return;
    }

    if (this._teamSelectors == null || !this._teamSelectors.isValidIndex(dispIndex)) return;
    var selector = this._teamSelectors[dispIndex];
    if (selector == null) return;

    this.updateCursorInput(HOST_INDEX, selector);

    if (UIUtility.isInputSubmit(HOST_INDEX)) {
      // WorldMap表示可能な最大人数を超えていたら選択不可能
      if (dispIndex >= this._maxPlayer) {
        UIUtility.playUISE("SE_sys_cmn_03");
        return;
      }

      if (this.canSetSelectedTeam(HOST_INDEX)) {
        onSubmit(selector);
      }
      // 登録できない場合は音を鳴らす
      else {
        UIUtility.playUISE("SE_sys_cmn_03");
      }
    }
    else if (UIUtility.isInputCancel(HOST_INDEX)) {
      isCancel = true;
      onCancel(selector);
    }
  }

  /// <summary>
  /// In ALL_FIX, any host submit tells the parent UI to go on and reports that the input was used.
  /// </summary>
  private bool isGoNextSetting() {
    if (UIUtility.isInputSubmit(HOST_INDEX)) {
      if (this._ui != null) {
        this._ui.onSubmitTeamSelect();
        this._ui.playSubmitSE();
      }
      return true;
    }

    return false;
  }

  /// <summary>
  /// Moves the cursor once when a direction is pressed, then waits inputInterval before repeating.
  /// Releasing the direction resets the timer to 0, so the next press moves at once.
  /// </summary>
  private void updateCursorInput(int playerIndex, GPTeamSelector teamSelector) {
    if (teamSelector == null) return;
    if (!this._inputTimers.isValidIndex(playerIndex)) return;

    // 一定時間参照するのを禁止する
    this._inputTimers[playerIndex] -= Time.deltaTime;

    // 移動方向を取得
    var moveDir = UIUtility.getInputDirection(playerIndex);

    if (moveDir != MoveDirection.None) {
      // For example, with an interval of 0.2, holding right moves the cursor at once and then
      // every 0.2 seconds.
      if (this._inputTimers[playerIndex] <= 0f) {
        teamSelector.updateContents(moveDir);
        if (this._inputModule != null) {
          // With no input module, the timer stays at or below 0, so a held direction moves the
          // cursor every frame.
          this._inputTimers[playerIndex] = this._inputModule.inputInterval;
        }
      }
    }
    // 入力がされなかったらリセットする
    else {
      this._inputTimers[playerIndex] = 0f;
    }
  }

  /// <summary>
  /// コントローラーの接続、非接続によるセットを行う
  /// </summary>
  /// <returns>false 接続されている true 接続されていない</returns>
  private bool setJoinStateByController(int controllerIndex) {
    // Returns false only for a joined controller that is still connected, the one case where the
    // caller goes on to read its cursor input. All other paths return true, so the caller skips
    // that controller this frame.
    var adapter = InputAdapter.getInstance();
    if (!this._isJoins.isValidIndex(controllerIndex)) return true;

    // リストにいる奴で切断されている場合は非表示にする
    if (this._isJoins[controllerIndex]) {
      // Joined and still connected: nothing changes.
      if (adapter.isConnected(controllerIndex)) return false;

      this.unJoin(controllerIndex);

      var dispIndex = System.Array.IndexOf(this._controlIndices, controllerIndex);

      // 非表示だったらスキップ
      if (dispIndex < 0 || !this._controlIndices.isValidIndex(dispIndex)) {
        this.vacateControl(controllerIndex);
        return true;
      }

      // A disconnect frees the slot, puts its selector into the wait state and lets the host take
      // the slot.
      this._controlIndices[dispIndex] = -1;

      // 切断された時、他の画面に切り替えるように設定が出来ていたら
      // もう一度初期化問題ないかテスト必要
      if (this._teamSelectors.isValidIndex(dispIndex) && this._teamSelectors[dispIndex] != null) {
        this._teamSelectors[dispIndex].setWaitState();
      }
      
      // 場所を空ける
      this.vacateControl(controllerIndex);
      return true;
    }

    // An unjoined controller that is disconnected is ignored.
    if (!adapter.isConnected(controllerIndex)) return true;

    // 入力があったらそのコントローラーに割り当てる
    if (UIUtility.isInputAny(controllerIndex)) {
      // A new controller always claims its own slot; if the host was there, setNextControlObj
      // moves the host elsewhere first.
      if (this._controlIndices[controllerIndex] != -1) {
        this.setNextControlObj(controllerIndex);
      }

      if (this._teamSelectors.isValidIndex(controllerIndex)) {
        var selector  = this._teamSelectors[controllerIndex];
        selector.setSelectState();
        // The claimed selector loses its team, so the new player must choose again before fixing.
        selector.setInvalidTeam();
      }

      if (this._controlIndices.isValidIndex(controllerIndex)) {
        this._controlIndices[controllerIndex] = controllerIndex;
      }

      this.join(controllerIndex);

      UIUtility.playUISE("SE_sys_cmn_00");
    }

    return true;
  }

  /// <summary>
  /// 下記以外
  /// インデックスが表示位置のである場所のセレクタ
  /// 接続されていない場所
  /// </summary>
  private void setEmptyTeamSelector() {
    // Searches from the last slot down for a slot other than the host's home that no controller
    // steers and that is already fixed, and gives it to the host to edit. With six slots, where
    // slots 5 and 4 are free but not fixed and slot 3 is free and fixed, the host goes to 3; if
    // none qualifies, it returns to its home slot.
    for (var i = this._teamSelectors.Length - 1; i >= 0; --i) {
      if (i == this._hostDispIndex) continue;
      if (!this._controlIndices.isValidIndex(i)) continue;
      if (this._controlIndices[i] != -1) continue;
      if (this._teamSelectors[i] == null)       continue;
      if (!this._teamSelectors[i].isFix)        continue;

      this._controlIndices[i] = HOST_INDEX;
      this._teamSelectors[i].setSelectState();

      return;
    }

    // 最後までいなかったらそのまま戻る
    if (this._controlIndices.isValidIndex(this._hostDispIndex)) {
      this._controlIndices[this._hostDispIndex] = HOST_INDEX;
    }
    if (this._teamSelectors.isValidIndex(this._hostDispIndex)) {
      this._teamSelectors[this._hostDispIndex].setSelectState();
    }
  }

  /// <summary>
  /// 全員Fix状態かどうか
  /// </summary>
  /// <returns>true:全員Fix状態 false:Fixしていないプレイヤーがいる </returns>
  private bool isAllPlayerFix() {
    if (this._teamSelectors == null) return false;

    // Only the first _maxPlayer slots count and null selectors are ignored, so if none remain this
    // returns true.
    for (var i = 0; i < this._teamSelectors.Length && i < this._maxPlayer; ++i) {
      var selector = this._teamSelectors[i];
      if (selector == null)   continue;
      if (!selector.isFix)    return false;
    }

    return true;
  }

  /// <summary>
  /// 横向きに変更する旨を出したほうがよい場合に開くダイアログを開く処理
  /// </summary>
  /// <returns>true: 開く or 開いている false: 開かない</returns>
  private bool execDispForciblyAsSetSidewaysDialog() {
    // Always returns false, so execMain and execAllFix go on past this check.
    return false;
  }

  /// <summary>
  /// チームを設定できるかどうか
  /// 両陣営同じ場合は設定できない
  /// 一つのプレイヤーのチームのみ変更しようとしていた場合は常に設定できるとする
  /// </summary>
  private bool canSetSelectedTeam(int checkIndex) {
    // Counts fixed selectors on the same team, leaving out slots this controller steers, and
    // allows the choice while the count is below _maxPlayer / 2.
    var dispIndex = Array.IndexOf(this._controlIndices, checkIndex);
    if (dispIndex < 0 || !this._teamSelectors.isValidIndex(dispIndex)) return false;

    var selector = this._teamSelectors[dispIndex];
    if (selector == null) return false;

    var targetTeamIndex = selector.getTeamIndex();
    var fixPlayerNum    = 0;

    // 選択したユーザーチームのユーザー数を数える
    for (var i = 0; i < this._teamSelectors.Length; ++i) {
      // 選択状態が同じだったらスキップ
      if (this._controlIndices[i] == checkIndex) continue;

      // Fix状態の者のみチェック
      if (!this._teamSelectors[i].isFix)                                  continue;
      if (this._teamSelectors[i].getTeamIndex() != targetTeamIndex) continue;

      ++fixPlayerNum;
    }

    // Mapにわかれることを確認する
    // 4 / 2 == 2人 OK
    // 4 / 2 == 3人 NG
    return fixPlayerNum < this._maxPlayer / 2;
  }

  /// <summary>
  /// 決定イベント
  /// </summary>
  private void onSubmit(GPTeamSelector team) {
    // Team -1 means no team is chosen yet, so the selector cannot be fixed.
    if (team == null || team.getTeamIndex() == -1) {
      UIUtility.playUISE("SE_sys_cmn_03");
      return;
    }

    team.onSubmit();
    UIUtility.playUISE("SE_sys_cmn_00");
  }

  /// <summary>
  /// キャンセルイベント
  /// </summary>
  private void onCancel(GPTeamSelector team) {
    if (team != null) team.onCancel();
    UIUtility.playUISE("SE_sys_cmn_01");
  }

  private void join(int playerIndex) {
    // Joining shows the player's default name instead of the COM name.
    if (this._isJoins.isValidIndex(playerIndex)) this._isJoins[playerIndex] = true;

    this.setPlayerName(playerIndex, false);
  }

  private void unJoin(int playerIndex) {
    if (this._isJoins.isValidIndex(playerIndex)) this._isJoins[playerIndex] = false;

    // プレイヤーネームもcomに戻す
    this.setPlayerName(playerIndex, true);
  }

  /// <summary>
  /// Applies the system font for the current language before setting the name, then switches the
  /// selector's waiting text to match.
  /// </summary>
  private void setPlayerName(int playerIndex, bool isCOM) {
    if (this._playerNames == null || !this._playerNames.isValidIndex(playerIndex)) return;

    var playerNameText  = this._playerNames[playerIndex];
    var localeMgr       = LocaleManager.getInstance();
    var code            = LocaleManager.getLanguageCode();
    var font            = localeMgr.getSystemFont(code);
    playerNameText.setSystemFont(font);

    var playerName = string.Empty;

    if (this._ui != null) {
      // Without a parent UI, the name stays an empty string.
      playerName = this._ui.getDefaultName(playerIndex, isCOM);
    }
    playerNameText.text = playerName;

    if (this._teamSelectors.isValidIndex(playerIndex)) {
      this._teamSelectors[playerIndex].setWaitingText(isCOM);
    }
  }

  /// <summary>
  /// Turns on only the icon at playerIndex and turns off the others.
  /// </summary>
  private void setHostIcon(int playerIndex) {
    if (this._hostIcons == null) return;

    for (var i = 0; i < this._hostIcons.Length; ++i) {
      if (!this._hostIcons.isValidIndex(i)) continue;

      var obj = this._hostIcons[i];
      if (obj == null) return;

      obj.SetActive(i == playerIndex);
    }
  }

  private void hideAllHostIcons() {
    if (this._hostIcons == null) return;

    for (var i = 0; i < this._hostIcons.Length; ++i) {
      if (!this._hostIcons.isValidIndex(i)) continue;

      var obj = this._hostIcons[i];
      if (obj == null) return;

      obj.SetActive(false);
    }
  }

  private bool isOpenForciblyAsSetSidewaysDialog() {
    // Reports no dialog when no parent UI is set.
    if (this._ui == null) return false;

    return this._ui.isOpenForciblyAsSetSidewaysDialog();
  }

  /// <summary>
  /// 空いている場所にホストが選択状態を戻す
  /// </summary>
  /// <param name="controlIndex">コントロールするコントローラーインデックス</param>
  private void vacateControl(int controlIndex) {
    if (!this._teamSelectors.isValidIndex(controlIndex)) return;
    if (!this._controlIndices.isValidIndex(controlIndex)) return;
    // The slot goes to the host only when the host steers no slot at all.
    if (System.Array.IndexOf(this._controlIndices, HOST_INDEX) >= 0) return;

    var selector = this._teamSelectors[controlIndex];
    selector.setSelectState();
    this._controlIndices[controlIndex] = HOST_INDEX;
  }
}
