/*
 * Lets the player raise or lower fire, bomb and speed levels by spending or refunding a point
 * balance. setCostType loads the three cost tables and the balance, and open then derives each
 * stat's level range, clamps the levels and fills the buttons. After that the owner calls process
 * once per step with input. Each call runs one step of a state machine: SELECT moves the highlight
 * between NavigationTable entries, and the EQUIP states change one stat with up/down. Submit fires
 * the highlighted button's click, and the click flags it sets drive the state changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//============================================================
public class EquipmentPanel : MonoBehaviour
{
	//============================================================
	public struct EquipmentInfo
	{
		public int baseLv;
		public int maxLv;
		public int currentLv;

		//------------------------------------------------------------
		public void fixCurrentLv() {
			// Levels start at 0 on the first open, so this lifts them to baseLv; it also pulls
			// levels back inside a range that has shrunk.
			currentLv = Mathf.Clamp(currentLv, baseLv, maxLv);
		}
		
		public bool isMaxLv() {
			return (currentLv == maxLv);
		}
		
		public bool isBaseLv() {
			return (currentLv == baseLv);
		}
		
		/// <summary>
		/// Maps a level to its cost slot. With baseLv 1, level 3 gives index 2, and costs[2] is the
		/// price of going from 3 to 4.
		/// </summary>
		public int getIndex(int refLv) {
			return refLv - baseLv;
		}
	}

	//============================================================
	private const string INVALID_COST = "---";
	private const int POSSESSION_POINT_KEY = 375;

	//============================================================
	[SerializeField] private NavigationTable _selectedObject;
	[SerializeField]
	private string[] _captionKeys;
	[SerializeField] private LocaleString _caption;
	[SerializeField] private LocaleString _posPointText;
	[SerializeField] private EquipmentButton _fireButton;
	[SerializeField] private EquipmentButton _bombButton;
	[SerializeField] private EquipmentButton _speedButton;

	//============================================================
	private bool _requestBack = false;
	private bool _requestSubmit = false;
	private bool _isClickFireButton = false;
	private bool _isClickBombButton = false;
	private bool _isClickSpeedButton = false;

	//============================================================
	private MoveDirection _inputDirection = MoveDirection.None;
	/// <summary>
	/// Balance of the selected currency. Buying is allowed only when the balance covers the cost,
	/// so it never goes below zero.
	/// </summary>
	private EquipmentInfoTypedef.TYPE _costType = EquipmentInfoTypedef.TYPE.POINT;
	
	private EquipmentInfo _fireInfo = new EquipmentInfo();
	private EquipmentInfo _bombInfo = new EquipmentInfo();
	private EquipmentInfo _speedInfo = new EquipmentInfo();
	
	private int[] _fireCosts = null;
	private int[] _bombCosts = null;
	private int[] _speedCosts = null;
	
	private uint _posPoint = 0;	// 所有しているポイント数
	private NavigationTable _currentSelected;

	/// <summary>
	/// Carries the balance into the text rendered under POSSESSION_POINT_KEY.
	/// </summary>
	private LocaleUtility.CharacterSelectEquipmentPointReplaceProc _possessionProc = new LocaleUtility.CharacterSelectEquipmentPointReplaceProc (0);

	//============================================================
	private FsmSystem	_fsm = new FsmSystem();
	
	//============================================================
	public GameObject selectedObject { get { return (_selectedObject == null) ? null : _selectedObject.gameObject; } }
	public bool isClose { get { return _fsm.isState(STATE.CLOSE); } }
	public int fireLv { get { return _fireInfo.currentLv; } }
	public int bombLv { get { return _bombInfo.currentLv; } }
	public int speedLv { get { return _speedInfo.currentLv; } }
	/// <summary>
	/// Levels bought above the base, e.g. current 4 with base 1 gives 3.
	/// </summary>
	public int fireItemNum { get { return _fireInfo.currentLv - _fireInfo.baseLv; } }
	public int bombItemNum { get { return _bombInfo.currentLv - _bombInfo.baseLv; } }
	public int speedItemNum { get { return _speedInfo.currentLv - _speedInfo.baseLv; } }
	
	//============================================================
	// ready
	public void onSelectReady() {
		close();
	}
	
	// fire
	public void onSelectFire() {
		if(_fireButton == null) return;
		// Only records the request; execSelect reads the flag after submitEvent and switches to
		// EQUIP_FIRE.
		_isClickFireButton = true;
	}
	
	// bomb
	public void onSelectBomb() {
		if(_bombButton == null) return;
		_isClickBombButton = true;
	}
	
	// speed
	public void onSelectSpeed() {
		if(_speedButton == null) return;
		_isClickSpeedButton = true;
	}

	//============================================================
	public void open() {
		// Requires setCostType beforehand, since it reads the cost tables and _posPoint set there.
		PlayerDefData def = SingletonBase<DefineManager>.getInstance().playerDef;
		
		// オープン
		gameObject.SetActive(true);
		
		// 初期値設定
		_currentSelected = _selectedObject;
		// _selectedObject is the starting highlight on every open.
		_currentSelected.setHighlitedState();
		_requestBack = false;
		
		// 属性Lv初期化
		_fireInfo.baseLv = def.baseFirePower;
		_bombInfo.baseLv = def.baseBombMax;
		_speedInfo.baseLv = def.baseSpeedLv;
		_fireInfo.maxLv = def.maxFirePower;
		_bombInfo.maxLv = def.maxBombMax;
		_speedInfo.maxLv = def.maxSpeedLv;
		
		// 再計算
		if(_fireCosts!=null) _fireInfo.maxLv = Mathf.Min(_fireInfo.maxLv, _fireInfo.baseLv + _fireCosts.Length);
		// Each level step needs one cost entry, so max is capped at base + table length. With base
		// 1, a defined max of 8 and 5 costs, max becomes 6.
		if(_bombCosts!=null) _bombInfo.maxLv = Mathf.Min(_bombInfo.maxLv, _bombInfo.baseLv + _bombCosts.Length);
		if(_speedCosts!=null) _speedInfo.maxLv = Mathf.Min(_speedInfo.maxLv, _speedInfo.baseLv + _speedCosts.Length);
		
		// Lvはレンジないに収める
		_fireInfo.fixCurrentLv();
		_bombInfo.fixCurrentLv();
		_speedInfo.fixCurrentLv();
		
		// 表示初期化
		initEquipmentUI(_fireInfo, _fireCosts, _fireButton);
		initEquipmentUI(_bombInfo, _bombCosts, _bombButton);
		initEquipmentUI(_speedInfo, _speedCosts, _speedButton);

		// The balance text is refreshed here because showCurrentEquipment only updates it when a
		// level changes.
		_possessionProc.setPossessionPoint (_posPoint);
		_posPointText.setLocaleString (POSSESSION_POINT_KEY, _possessionProc);
		
		// 初期ステート
		_fsm.setState(STATE.SELECT);
		// Runs the machine once right away rather than waiting for the next process call.
		_fsm.execute();
	}
	
	public void setCostType(EquipmentInfoTypedef.TYPE type, uint initPoint=0) {
		SaveDataManager saveData = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		CharacterDataManager charData = SingletonBase<CharacterDataManager>.getInstance();
		_costType = type;
		_fireCosts = charData.getEquipmentInfo(CharacterDataManager.EQUIPMENT_TYPE.FIRE, type);
		_bombCosts = charData.getEquipmentInfo(CharacterDataManager.EQUIPMENT_TYPE.BOMB, type);
		_speedCosts = charData.getEquipmentInfo(CharacterDataManager.EQUIPMENT_TYPE.SPEED, type);
		switch(_costType) {
		// GEM reads the saved gem count and POINT takes initPoint. TICKET and any other type leave
		// _posPoint at its previous value.
		case EquipmentInfoTypedef.TYPE.GEM: _posPoint = saveData.systemData.getGems(); break;
		case EquipmentInfoTypedef.TYPE.POINT: _posPoint = initPoint; break;
		case EquipmentInfoTypedef.TYPE.TICKET:
			break;
		default:
			break;
		}
	}
	
	public void close() {
		gameObject.SetActive(false);
		
		// Currentタブを空に
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
		
		// isClose reports true from here until the next open.
		_fsm.setState(STATE.CLOSE);
	}
	
	public void setCaption(int captionNumber) {
		if (_caption == null || !_captionKeys.isValidIndex (captionNumber)) {
			return;
		}
		_caption.setLocaleString (_captionKeys[captionNumber]);
	}
	
	/// <summary>
	/// Input is stored in fields for the state callbacks to read during this one execute.
	/// </summary>
	public void process(MoveDirection inputDirection, bool requestBack, bool requestSubmit) {
		_inputDirection = inputDirection;
		_requestBack = requestBack;
		_requestSubmit = requestSubmit;
		_fsm.execute();
	}
	
	//============================================================
	private void Awake()
	{
		// CLOSE has no callbacks, so process does nothing while closed.
		_fsm.init( new IFsmState[] {
			new FsmState(STATE.CLOSE),
			new FsmState(STATE.SELECT,			entrySelect, execSelect),
			new FsmState(STATE.EQUIP_FIRE,		entryFire, execFire, exitFire),
			new FsmState(STATE.EQUIP_BOMB,		entryBomb, execBomb, exitBomb),
			new FsmState(STATE.EQUIP_SPEED,		entrySpeed, execSpeed, exitSpeed)
		});
	}
	
	private void initEquipmentUI(EquipmentInfo info, int[] costs, EquipmentButton button) {
		// Without a cost table the button keeps whatever text it had.
		if (costs == null) {
			return;
		}

		string costText = INVALID_COST;
		int index = info.getIndex(info.currentLv);
		// At the cap the index equals the table length, so the cost shows '---'. With base 1, 3
		// costs and max 4, level 4 gives index 3, which is out of range.
		if (costs.isValidIndex (index)) {
			costText = costs[index].ToString();
		}
		
		button.init (info.currentLv, costText, info.isMaxLv());
	}

	//============================================================
	private void entrySelect(FsmSystem fsm) {
		// 決定ボタンを無効化
		_isClickFireButton = false;
		_isClickBombButton = false;
		_isClickSpeedButton = false;
		
		_requestBack = false;
	}

	private FsmSystem.ACTION execSelect(FsmSystem fsm) {
		if(_currentSelected == null) return	FsmSystem.ACTION.END;
		
		// A back request closes the panel, but the rest of this step still runs.
		if(_requestBack) {
			close();
		}
		
		// getObject returns the neighbour in the given direction or null. The move sound plays
		// only for a real direction.
		NavigationTable select = _currentSelected.getObject(_inputDirection);
		if(select != null) {
			_currentSelected.setNormalState();
			_currentSelected = select;
			_currentSelected.setHighlitedState();
			if(_inputDirection != MoveDirection.None) UIUtility.playUISE("SE_sys_cmn_02");
		}
		
		submitEvent();
		
		// 決定ボタン状態による遷移
		if(_isClickFireButton) _fsm.setState(STATE.EQUIP_FIRE);
		else if(_isClickBombButton) _fsm.setState(STATE.EQUIP_BOMB);
		else if(_isClickSpeedButton) _fsm.setState(STATE.EQUIP_SPEED);
		
		return	FsmSystem.ACTION.END;
	}
	
	// fire
	private void entryFire(FsmSystem fsm) {
		// 入力できない
		if(_fireButton == null) {
			// Without a button the stat cannot be edited, so control returns to SELECT.
			_fsm.setState(STATE.SELECT);
			return;
		}
		_fireButton.openEditText();
		
		// 決定ボタンを無効化
		_isClickFireButton = false;
		_isClickBombButton = false;
		_isClickSpeedButton = false;
		
		// Drops any pending submit so it does not immediately confirm the edit.
		_requestSubmit = false;
	}
	
	private FsmSystem.ACTION execFire(FsmSystem fsm) {
		int nowLv = _fireInfo.currentLv;
		_fireInfo.currentLv = changeEquimentValue(_fireInfo, nowLv, _fireCosts);
		showCurrentEquipment(_fireButton, _fireInfo, nowLv, _fireCosts);
		
		submitEvent();
		
		// Confirming returns to SELECT, and exitFire switches the button back to its main view.
		// Neither confirm nor back undoes the level change, so the spent points stay spent.
		if(_isClickFireButton)	{
			_fsm.setState(STATE.SELECT);
		}
		else if(_requestBack) {
			UIUtility.playUISE("SE_sys_cmn_01");
			_fsm.setState(STATE.SELECT);
		}
		
		return	FsmSystem.ACTION.END;
	}
	
	private void exitFire(FsmSystem fsm) {
		if(_fireButton == null) return;
		_fireButton.closeEditText();
	}
	
	// bomb
	private void entryBomb(FsmSystem fsm) {
		// 入力できない
		if(_bombButton == null) {
			fsm.setState(STATE.SELECT);
			return;
		}
		_bombButton.openEditText();
		
		// 決定ボタンを無効化
		_isClickFireButton = false;
		_isClickBombButton = false;
		_isClickSpeedButton = false;
	}
	
	private FsmSystem.ACTION execBomb(FsmSystem fsm) {
		int nowLv = _bombInfo.currentLv;
		_bombInfo.currentLv = changeEquimentValue(_bombInfo, nowLv, _bombCosts);
		showCurrentEquipment(_bombButton, _bombInfo, nowLv, _bombCosts);
		
		submitEvent();
		
		if(_isClickBombButton)	{
			_fsm.setState(STATE.SELECT);
		}
		else if(_requestBack) {
			UIUtility.playUISE("SE_sys_cmn_01");
			_fsm.setState(STATE.SELECT);
		}
		
		return	FsmSystem.ACTION.END;
	}
	
	private void exitBomb(FsmSystem fsm) {
		if(_bombButton == null) return;
		_bombButton.closeEditText();
	}
	
	// speed
	private void entrySpeed(FsmSystem fsm) {
		// 入力できない
		if(_speedButton == null) {
			fsm.setState(STATE.SELECT);
			return;
		}
		_speedButton.openEditText();
		
		// 決定ボタンを無効化
		_isClickFireButton = false;
		_isClickBombButton = false;
		_isClickSpeedButton = false;
	}
	
	private FsmSystem.ACTION execSpeed(FsmSystem fsm) {
		int nowLv = _speedInfo.currentLv;
		_speedInfo.currentLv = changeEquimentValue(_speedInfo, nowLv, _speedCosts);
		showCurrentEquipment(_speedButton, _speedInfo, nowLv, _speedCosts);
		
		submitEvent();
		
		if(_isClickSpeedButton)	{
			_fsm.setState(STATE.SELECT);
		}
		else if(_requestBack) {
			UIUtility.playUISE("SE_sys_cmn_01");
			_fsm.setState(STATE.SELECT);
		}
		
		return	FsmSystem.ACTION.END;
	}
	
	private void exitSpeed(FsmSystem fsm) {
		if(_speedButton == null) return;
		_speedButton.closeEditText();
	}

	//============================================================
	private struct STATE
	{
		public const string CLOSE	= "close";
		public const string SELECT	= "select";
		public const string EQUIP_FIRE	= "equipFire";
		public const string EQUIP_BOMB	= "equipBomb";
		public const string EQUIP_SPEED	= "equipSpeed";
	}
	
	//============================================================
	// 装備更新
	private int changeEquimentValue(EquipmentInfo info, int oldLv, int[] costs) {
		// Up buys the next level for costs[index of oldLv] when the balance covers it. Down always
		// drops one level while above base and refunds costs[index of newVal], the price of the
		// step being undone. Trace with base 1, costs [10,20,30] and balance 50: Up gives Lv2 and
		// 40, Up gives Lv3 and 20, Down gives Lv2 and 40.
		int newVal = oldLv;
		int index = info.getIndex (oldLv);
		uint cost = 0;
		switch(_inputDirection) {
		case MoveDirection.Up:
			if(oldLv != info.maxLv) {
				if (costs.isValidIndex (index)) {
					cost = (uint)costs[index];
					if(_posPoint >= cost) {
						newVal = Mathf.Min(oldLv+1, info.maxLv);
						_posPoint -= cost;
						UIUtility.playUISE("SE_sys_cmn_02");
					}
				}
			}
			break;
		case MoveDirection.Down:
			if(oldLv != info.baseLv) {
				newVal = Mathf.Max(oldLv-1, info.baseLv);

				int newIndex = info.getIndex(newVal);

				// When the refund slot is out of range the level still drops, but no points are
				// returned.
				if (costs.isValidIndex (newIndex)) {
					cost = (uint)costs[newIndex];
					_posPoint += cost;
					UIUtility.playUISE("SE_sys_cmn_02");
				}
			}
			break;
		default:
			break;
		}
		
		return newVal;
	}

	// 現在Lv表示更新
	private void showCurrentEquipment(EquipmentButton button, EquipmentInfo info, int oldValue, int[] costs) {
		// Skips the redraw when the level did not change, such as a refused purchase.
		if(oldValue == info.currentLv) return;
		if(costs == null || _posPointText == null) return;
		
		string costText = INVALID_COST;
		int index = info.getIndex(info.currentLv);
		bool isMax = false;
		
		if(info.isMaxLv()) {
			costText = INVALID_COST;
			isMax = true;
		}
		else {
			// If the next level's cost slot is missing, neither the button nor the balance text is
			// updated.
			if (!costs.isValidIndex (index)) {
				return;
			}
			costText = costs[index].ToString();
		}
		
		button.updateText (info.currentLv, costText, isMax);
		_possessionProc.setPossessionPoint (_posPoint);
		_posPointText.setLocaleString (POSSESSION_POINT_KEY, _possessionProc);
	}
	
	private void submitEvent()
	{
		// Each submit request is used at most once.
		if(_requestSubmit==false) return;
		_requestSubmit = false;
		
		Button button = _currentSelected.mainButton;
		if(button == null) return;
		Button.ButtonClickedEvent onClickEvent = button.onClick;
		if(onClickEvent == null) return;
		
		// Invokes the highlighted entry's click listeners, which can set the click flags checked
		// right after this call.
		onClickEvent.Invoke();
		UIUtility.playUISE("SE_sys_cmn_00");
	}
}
