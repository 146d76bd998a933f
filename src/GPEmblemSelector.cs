/*
 * Drives one emblem picker through three states (waiting, selecting and fixed) on top of the list
 * selection inherited from AbstractParamSelector. init loads the usable emblem list from
 * EmblemDataManager, registers the states and starts in wait. onSubmit advances one state,
 * onCancel steps back one, and the set*State methods jump straight to a state. Entry and exit
 * handlers show or hide the arrows and the fix image, tint the emblem with the team color while
 * fixed, and report fixes and cancelled selections to the IEmblemController under the display
 * index.
 */
using UnityEngine.UI;

/// <summary>
/// エンブレムの選択システムクラス.
/// </summary>
public class GPEmblemSelector : AbstractParamSelector
{
    //==============================================================
    // 変数(in constructor).
    //==============================================================
    /// <summary>ステートステートID.</summary>
    protected State STATE;

    //==============================================================
    // 変数(SerializeField)
    //==============================================================
    /// <summary>アニメータ矢印.</summary>
    [UnityEngine.SerializeField] private ArrowAnimators _arrows = null;
    /// <summary>エンブレムイメージ.</summary>
    [UnityEngine.SerializeField] private Image _emblemImage = null;
    /// <summary>確定イメージ.</summary>
    [UnityEngine.SerializeField] private Image _fixImage = null;

    //==============================================================
    // 変数.
    //==============================================================
    /// <summary>ファイナルステートマシン.</summary>
    private FsmSystem _fsm = new FsmSystem();
    /// <summary>エンブレムコントローラー.</summary>
    private IEmblemController _emblemController = null;
    /// <summary>エンブレム情報たち.</summary>
    private GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData[] _datas = null;
    /// <summary>表示用のインデックス.</summary>
    private int _displayIndex;
    /// <summary>キャンセルリクエスト.</summary>
    private bool _cancelRequest = false;

    //==============================================================
    // プロパティ.
    //==============================================================
    /// <summary>確定済み.</summary>
    public bool isFix
    {
        // True only while the machine is in the fixed state; entering that state is what calls
        // IEmblemController.onFix.
        get { return _fsm.isState(STATE.FIX); }
    }

    /// <summary>ファイナルステートマシンへの公開プロパティ.</summary>
    protected FsmSystem fsm
    {
        get { return _fsm; }
    }

    /// <summary>処理中.</summary>
    public bool isWait
    {
        get { return _fsm.isState(STATE.WAIT); }
    }

    //==============================================================
    // パブリック関数.
    //==============================================================
    /// <summary>
    /// 初期化.
    /// </summary>
    public void init(IEmblemController emblemController, int displayIndex)
    {
        EmblemDataManager manager = SingletonBase<EmblemDataManager>.getInstance();
        // The list is fetched once per init. getDataLength, setSelectType, getEmblemId and
        // onSelected all index into this same array, so calling init again replaces the list for
        // every one of them.
        _datas = manager.getUsableEmblemInfos();

        // fsm初期化.
        _fsm.init(3);

        // Registration order matters: onSubmit advances with fsm.next and onCancel moves to
        // curStateIndex - 1, so both step by state index and rely on these three states staying
        // registered as WAIT, SELECT, FIX.
        STATE.WAIT = _fsm.add(new FsmState("wait", entryWait, null, null));
        STATE.SELECT = _fsm.add(new FsmState("select", entrySelect, null, exitSelect));
        STATE.FIX = _fsm.add(new FsmState("fix", entryFix, null, exitFix));

        _fsm.execute();

        // The controller and display index are stored before the wait state is entered, since
        // entryFix, onCancelSelectState and the default choice in setSelectType all read them.
        _emblemController = emblemController;
        _displayIndex = displayIndex;

        base.init(displayIndex);

        // Every picker starts in wait: arrows and fix image hidden, cancel flag cleared.
        _fsm.setState(STATE.WAIT);

        _fsm.execute();
    }

    /// <summary>
    /// リセット.
    /// </summary>
    public void reset(int itemId, bool isSelectState)
    {
        // The inherited reset runs with itemId before the state is forced, so the entry handlers
        // below run after it.
        reset(itemId);

        // Leaving FIX here runs exitFix and restores the white color. Leaving SELECT here does not
        // report an unselect, because _cancelRequest is only true inside onCancel.
        if (isSelectState) {
            _fsm.setState(STATE.SELECT);
            _fsm.execute();
        } else {
            _fsm.setState(STATE.WAIT);
            _fsm.execute();
        }
    }

    /// <summary>
    /// 表示項目を強制的に選択する.
    /// </summary>
    /// <param name="emblemId">選択するエンブレムID.</param>
    public void setSelectType(EmblemDataManager.EmblemID emblemId)
    {
        if (_emblemImage == null || _emblemController == null || _datas == null) {
            return;
        }

        // select stays 0 unless a matching entry or the parity default below overwrites it.
        int select = 0;
        bool isFound = false;

        for (int i = 0; i < _datas.Length; ++i) {
            GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData data = _datas[i];
            if (data == null) {
                continue;
            }

            // A match needs both the content type and the emblem id to agree. Null entries are
            // skipped and the first match wins.
            if (data.contentType == emblemId.contentType && data.id == emblemId.emblemId) {
                select = i;
                isFound = true;
                break;
            }
        }

        if (!isFound) {
            // When the emblem is not found, the default is chosen by team parity: display index 0
            // gets item 0, index 1 gets item 1, index 2 gets item 0 again. With fewer than two
            // entries, item 0 is used.
            select = _displayIndex % 2;
            if (select >= _datas.Length) {
                select = 0;
            }
        }

        // Rejects an empty list: with zero entries select stays 0, this check fails, and neither
        // the base selection nor the sprite changes.
        if (!_datas.isValidIndex(select)) {
            return;
        }

        // The base selection is moved before the sprite is set, so both reflect the same index.
        base.setSelectType(select);

        // select is a valid index into the array at this point.
        GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData emblemInfoData = _datas[select];
        EmblemDataManager manager = SingletonBase<EmblemDataManager>.getInstance();
        // Uses the NORMAL icon variant, as onSelected does.
        _emblemImage.sprite = manager.getEmblemIcon(emblemInfoData, EmblemDataManager.EMBLEM_TYPE.NORMAL);
    }

    /// <summary>
    /// 決定イベント.
    /// </summary>
    public void onSubmit()
    {
        // 確定モード時は以下の処理を行わない.
        if (_fsm.isState(STATE.FIX)) {
            return;
        }

        // From WAIT this enters SELECT and shows the arrows. From SELECT it enters FIX, which
        // notifies the controller and tints the emblem.
        _fsm.next();
        _fsm.execute();
    }

    /// <summary>
    /// キャンセルイベント.
    /// </summary>
    /// <returns>処理の有無.</returns>
    public virtual bool onCancel()
    {
        // 待機モード時は以下の処理を行わない.
        if (_fsm.isState(STATE.WAIT)) {
            // Returning false tells the caller that nothing was undone, so it can handle the
            // cancel itself.
            return false;
        }

        // キャンセルリクエスト.
        _cancelRequest = true;

        // The flag is raised before this transition so that exitSelect sees it when moving from
        // SELECT to WAIT and calls onCancelSelectState. Moving from FIX to SELECT runs exitFix
        // instead, and entrySelect clears the flag again. Example: a picker in SELECT moves to
        // WAIT and the controller receives onUnselect(_displayIndex).
        _fsm.setState(_fsm.curStateIndex - 1);
        _fsm.execute();

        return true;
    }

    /// <summary>
    /// キャンセル時の処理.
    /// </summary>
    public void onCancelSelectState()
    {
        // Reached only from exitSelect during a cancel. Without a controller there is no one to
        // notify.
        if (_emblemController == null) {
            return;
        }

        _emblemController.onUnselect(_displayIndex);
    }

    /// <summary>
    /// 待機モードに移行.
    /// </summary>
    public void setWaitState()
    {
        _fsm.setState(STATE.WAIT);
        _fsm.execute();
    }

    /// <summary>
    /// 選択モードに移行.
    /// </summary>
    public void setSelectState()
    {
        _fsm.setState(STATE.SELECT);
        _fsm.execute();
    }

    /// <summary>
    /// 確定モードに移行.
    /// </summary>
    public void setFixState()
    {
        // Jumping straight to FIX still runs entryFix, so the controller is notified even if
        // SELECT was never entered.
        _fsm.setState(STATE.FIX);
        _fsm.execute();
    }

    /// <summary>
    /// 項目を移動する.
    /// </summary>
    /// <param name="direction">移動方向.</param>
    public override void updateContents(UnityEngine.EventSystems.MoveDirection direction)
    {
        // Moves are ignored outside SELECT, so waiting or fixed pickers keep their emblem.
        if (!_fsm.isState(STATE.SELECT)) {
            return;
        }

        base.updateContents(direction);

        if (_arrows != null) {
            // The arrow for the move direction animates only after the base class has handled the
            // move.
            _arrows.activeArrowAnimation(direction);
        }
    }

    /// <summary>
    /// アイテムの個数.
    /// </summary>
    /// <returns>アイテムの個数.</returns>
    public override int getDataLength()
    {
        if (_datas == null) {
            // With no list loaded yet, the base selector sees zero items.
            return 0;
        }

        return _datas.Length;
    }

    /// <summary>
    /// エンブレムIDを返す.
    /// </summary>
    /// <returns>エンブレムID.</returns>
    public EmblemDataManager.EmblemID getEmblemId()
    {
        // Takes the base class's current data index and maps it back through _datas. An
        // out-of-range index or a null entry yields INVALID_ID instead of throwing.
        int index = getDataIndex();

        if (_datas == null || !_datas.isValidIndex(index)) {
            return EmblemDataManager.EmblemID.INVALID_ID;
        }

        GPBattleEmblemInfoDataTable.GPBattleEmblemInfoData data = _datas[index];
        if (data == null) {
            return EmblemDataManager.EmblemID.INVALID_ID;
        }

        return EmblemDataManager.getEmblemId(data);
    }

    //==============================================================
    // プライベート関数.
    //==============================================================
    /// <summary>
    /// 待機ステートへの遷移.
    /// </summary>
    /// <param name="fsm">FiniteStateMachine.</param>
    private void entryWait(FsmSystem fsm)
    {
        // Wait hides both the fix image and the arrows, so an idle picker shows only the emblem.
        if (_fixImage != null) {
            _fixImage.enabled = false;
        }

        if (_arrows != null) {
            _arrows.setActiveObjects(false);
        }

        // Each entry handler clears the cancel flag, so a flag raised by onCancel never outlasts
        // the transition it was set for.
        _cancelRequest = false;
    }

    /// <summary>
    /// 選択ステートへの遷移.
    /// </summary>
    /// <param name="fsm">FiniteStateMachine.</param>
    private void entrySelect(FsmSystem fsm)
    {
        if (_fixImage != null) {
            _fixImage.enabled = false;
        }

        if (_arrows != null) {
            // Arrows are visible only while selecting.
            _arrows.setActiveObjects(true);
        }

        _cancelRequest = false;
    }

    /// <summary>
    /// 選択ステートからの脱出.
    /// </summary>
    /// <param name="fsm">FiniteStateMachine.</param>
    private void exitSelect(FsmSystem fsm)
    {
        // Only a cancel reports an unselect. Leaving SELECT by submit goes to FIX without calling
        // the controller here.
        if (_cancelRequest) {
            // キャンセル時の処理を行う.
            onCancelSelectState();
        }
    }

    /// <summary>
    /// 確定ステートへの遷移.
    /// </summary>
    /// <param name="fsm">FiniteStateMachine.</param>
    private void entryFix(FsmSystem fsm)
    {
        if (_fixImage != null) {
            _fixImage.enabled = true;
        }

        if (_arrows != null) {
            _arrows.setActiveObjects(false);
        }

        _cancelRequest = false;

        // Called on every entry into FIX, whether it comes through onSubmit or setFixState.
        if (_emblemController != null) {
            _emblemController.onFix(_displayIndex);
        }

        // 確定時に画像の色を変える.
        if (_emblemImage != null && BattleDef.TEAM_COLORS.isValidIndex(_displayIndex)) {
            // The tint is applied only when the display index has a team color, and exitFix resets
            // it to white whenever the picker leaves FIX. Example: display index 1 uses
            // TEAM_COLORS[1] only if that array has at least two entries.
            _emblemImage.color = BattleDef.TEAM_COLORS[_displayIndex];
        }
    }

    /// <summary>
    /// 確定ステートからの脱出.
    /// </summary>
    /// <param name="fsm">FiniteStateMachine.</param>
    private void exitFix(FsmSystem fsm)
    {
        // 脱出時に画像の色を戻す.
        if (_emblemImage != null) {
            _emblemImage.color = UnityEngine.Color.white;
        }
    }

    //==============================================================
    // オーバーライド.
    //==============================================================
    /// <summary>
    /// 選択時の処理.
    /// </summary>
    /// <param name="selected">SelectionButton.</param>
    protected override void onSelected(SelectionButton selected, int moveCount)
    {
        // The base class handles the selection first, and getDataIndex below then reads the index
        // from the base class.
        base.onSelected(selected, moveCount);

        int index = getDataIndex();

        if (_emblemImage != null && _emblemController != null && _datas != null && _datas.isValidIndex(index)) {
            EmblemDataManager manager = SingletonBase<EmblemDataManager>.getInstance();
            _emblemImage.sprite = manager.getEmblemIcon(_datas[index], EmblemDataManager.EMBLEM_TYPE.NORMAL);
        }
    }

    /// <summary>
    /// 項目にデータを貼る.
    /// </summary>
    /// <param name="itemId">アイテムID.</param>
    /// <param name="buttonIdx">ボタンのインデックス.</param>
    /// <returns>成否.</returns>
    protected override bool attachItemInformation(int itemId, int buttonIdx)
    {
        // Binds data entry itemId to the button at buttonIdx. It fails when the button, its info,
        // its Button or its locale component is missing.
        SelectionButton buttonComponent = getButtonComponent(buttonIdx);
        if (buttonComponent == null) {
            return false;
        }

        ListItemBase buttonInfo = buttonComponent.buttonInfo;
        if (buttonInfo == null) {
            return false;
        }

        // The item ID is stored before the button and locale checks, so it is set even when the
        // method then returns false.
        buttonInfo.itemID = itemId;

        if (buttonComponent.button == null || buttonComponent.locale == null) {
            return false;
        }

        // Name and label change only for an index inside _datas. An out-of-range itemId leaves
        // them untouched and still returns true.
        if (_datas != null && _datas.isValidIndex(itemId)) {
            string emblemName = _datas[itemId].name;
            buttonComponent.button.name = emblemName;
            buttonComponent.locale.setLocaleString(emblemName, null);
        }

        return true;
    }

    //==============================================================
    // 型定義.
    //==============================================================
	/// <summary>ステート定義.</summary>
	protected struct State
	{
        /// <summary>
        /// Filled in init with the indices returned by FsmSystem.add. Before init runs, all three
        /// are zero.
        /// </summary>
        public int WAIT;
        public int SELECT;
        public int FIX;
	}

    /// <summary>
    /// エンブレムコントローラインターフェース.
    /// </summary>
    public interface IEmblemController
    {
        /// <summary>
        /// 選択解除イベント時の処理.
        /// </summary>
        /// <param name="teamIndex">チームのインデックス.</param>
        void onUnselect(int teamIndex);

        /// <summary>
        /// 確定時に行う処理.
        /// </summary>
        /// <param name="dispIndex">表示用のインデックス.</param>
        void onFix(int dispIndex);
    }
}
