/*
 * Shows one equipment stat on a button. The main view holds a level label, and the edit view holds
 * the current level, the next level and the cost of the next step. init and updateText fill these
 * labels; at the cap they show the localized MAX text and '---' for the next level. openEditText
 * and closeEditText switch between the two views and clear or restore the button's navigation
 * around editing.
 */
using UnityEngine;
using UnityEngine.UI;

//============================================================
public class EquipmentButton : MonoBehaviour
{
	//============================================================
	private const string INVALID_LV = "---";
	private const LocaleDef.COMMON MAX_LV_TEXT = LocaleDef.COMMON.MAX;

	//============================================================
	[SerializeField] private Button _button;
	[SerializeField] private GameObject _editTextObj;
	[SerializeField] private GameObject _mainTextObj;
	[SerializeField] private LocaleString _mainLvText;
	[SerializeField] private LocaleString _currentLvText;
	[SerializeField] private LocaleString _nextLvText;
	[SerializeField] private Text _costText;

	/// <summary>
	/// Navigation captured from the button in Start and put back by closeEditText.
	/// </summary>
	private Navigation _originalNav = new Navigation();
	/// <summary>
	/// Set to mode None in Start and applied while the edit view is open.
	/// </summary>
	private Navigation _cleanNav = new Navigation();

	//============================================================
	public void init(int initNum, string cost, bool isMax)
	{
		// 使うかどうかチェック
		if(_mainTextObj==null || _editTextObj==null ||
			_currentLvText==null || _nextLvText==null || _mainLvText==null ||  _costText==null) return;

		// Every init resets to the main view. The guard above leaves everything unchanged if any
		// reference is unassigned.
		_mainTextObj.SetActive(true);
		_editTextObj.SetActive(false);

		// 値を渡す
		if(isMax) {
			// At the cap the current and main labels show the localized MAX string and the next
			// label shows '---'.
			LocaleManager lm = SingletonBase<LocaleManager>.getInstance();
			string maxStr = lm.tbl.getLocaleDataVal(MAX_LV_TEXT);
			_currentLvText.setStringDirectly(maxStr);
			_nextLvText.setStringDirectly(INVALID_LV);
			_mainLvText.setStringDirectly(maxStr);
		}
		else {
			_currentLvText.setStringDirectly(initNum.ToString());
			_mainLvText.setStringDirectly(initNum.ToString());
			// The next level is one above the current, so initNum 3 shows 3 and 4.
			_nextLvText.setStringDirectly((initNum+1).ToString());
		}

		_costText.text = cost;
	}

	public void openEditText()
	{
		if(_button==null || _mainTextObj==null || _editTextObj==null) return;

		_mainTextObj.SetActive(false);
		_editTextObj.SetActive(true);

		// With navigation mode None, directional input cannot move UI focus off this button while
		// its value is being edited.
		_button.navigation = _cleanNav;
	}

	public void closeEditText()
	{
		if(_button==null || _mainTextObj==null || _editTextObj==null) return;

		_mainTextObj.SetActive(true);
		_editTextObj.SetActive(false);

		_button.navigation = _originalNav;
	}

	/// <summary>
	/// Follows the same label rules as init but does not switch views, so it can refresh the edit
	/// view in place.
	/// </summary>
	public void updateText(int itemNum, string cost, bool isMax)
	{
		if(_currentLvText==null || _nextLvText==null || _mainLvText==null || _costText==null) return;

		if(isMax) {
			LocaleManager lm = SingletonBase<LocaleManager>.getInstance();
			string maxStr = lm.tbl.getLocaleDataVal(MAX_LV_TEXT);
			_currentLvText.setStringDirectly(maxStr);
			_nextLvText.setStringDirectly(INVALID_LV);
			_mainLvText.setStringDirectly(maxStr);
		}
		else {
			_currentLvText.setStringDirectly(itemNum.ToString());
			_nextLvText.setStringDirectly((itemNum+1).ToString());
			_mainLvText.setStringDirectly(itemNum.ToString());
		}

		_costText.text = cost;
	}

	//============================================================
	private void Awake()
	{
		// no action
	}

	private void Start()
	{
		// Captures the navigation set on the button. If openEditText or closeEditText runs before
		// Start, they apply the field initializers' values instead.
		_originalNav = _button.navigation;
		_cleanNav.mode = Navigation.Mode.None;
	}
}
