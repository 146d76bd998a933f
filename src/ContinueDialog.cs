/*
 * Shows the continue offer and its detail dialog. init must run before open. It fills the cost
 * message and picks one of three layouts: free continue, paid continue with gem counts before and
 * after, or not enough gems with the continue button off. It also records which item open will
 * select first. open and close show and hide the root object, and close dismisses the detail
 * dialog too.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// コンティニューダイアログ
/// </summary>
public class ContinueDialog : Dialog
{
	/// <summary>コンティニュートーク</summary>
	[SerializeField]
	private LocaleString _continueConfirm;

	/// <summary>ジェム不足時表示オブジェクト</summary>
	[SerializeField]
	private GameObject _gemLackObject;

	/// <summary>ジェム不足時と変化時の表示オブジェクト</summary>
	[SerializeField]
	private GameObject _gemChangeObject;
	

	/// <summary>無料コンティニュー時の表示オブジェクト</summary>
	[SerializeField]
	private GameObject _noCostcontinueText;

	/// <summary>コンティニューボタン</summary>
	[SerializeField]
	private Button _continueButton;

	/// <summary>詳細ダイアログ</summary>
	[SerializeField]
	private Dialog _confirmationDialog;

	/// <summary>コンティニュー前所持ジェム</summary>
	[SerializeField]
	private Text _preGem;

	/// <summary>コンティニュー後所持ジェム</summary>
	[SerializeField]
	private Text _postGem;

	/// <summary>選択中オブジェクト</summary>
	private int _selectedIndex;

    /// <summary>
    /// ローケールキー
    /// </summary>
    private int CONTINUE_LOCALE = 601;
    
	/// <summary>
	/// コンティニュートーク用文字列変換
	/// </summary>
	private LocaleUtility.StoryContinueGemReplaceProc _continueGemProc = new LocaleUtility.StoryContinueGemReplaceProc(0);

	/// <summary>
	/// コンティニューダイアログの初期化
	/// </summary>
	/// <param name="preGem">コンティニュー前のジェム数</param>
	/// <param name="postGem">コンティニュー後のジェム数</param>
	/// <param name="continueGem">コンティニューに必要なジェム数</param>
	/// <param name="canContinue">コンティニュー可能状態なのか</param>
	public void init(uint preGem, uint postGem, uint continueGem, bool canContinue)
	{
		// If any of these three is unassigned, init changes nothing, including the selection index
		// from an earlier call.
		if (_preGem == null || _postGem == null || _continueConfirm == null)
		{
			return;
		}

		// コンティニューダイアログ初期化
		_continueGemProc.setContinueGem(continueGem);
		// The required gem count goes into the locale text before a layout is chosen, so the text
		// is set even when the free layout hides it.
		_continueConfirm.setLocaleString(CONTINUE_LOCALE, _continueGemProc);

		// コンティニューできる場合
		if (canContinue)
		{
			// A zero cost shows only the free-continue text; gem counts are written only in the
			// paid case, e.g. preGem 100 and postGem 70 show as "100" and "70".
			if (continueGem == 0)
			{
				if (_gemLackObject != null)
				{
					_gemLackObject.SetActive(false);
				}

				if (_gemChangeObject != null)
				{
					_gemChangeObject.SetActive(false);
				}

				_continueConfirm.gameObject.SetActive(false);
				if (_noCostcontinueText != null)
				{
					_noCostcontinueText.SetActive(true);
				}
			}
			else
			{
				if (_gemLackObject != null)
				{
					_gemLackObject.SetActive(false);
				}

				if (_gemChangeObject != null)
				{
					_gemChangeObject.SetActive(true);
				}

				_continueConfirm.gameObject.SetActive(true);
				if (_noCostcontinueText != null)
				{
					_noCostcontinueText.SetActive(false);
				}

				_preGem.text = preGem.ToString();
				_postGem.text = postGem.ToString();
			}

			if (_continueButton != null)
			{
				_continueButton.enabled = true;
				_continueButton.interactable = true;
			}

			// Index 0 makes open start on the continue item.
			_selectedIndex = 0;
		}
		// コンティニューできなかった時
		else
		{

			if (_gemLackObject != null)
			{
				_gemLackObject.SetActive(true);
			}

			if (_gemChangeObject != null)
			{
				_gemChangeObject.SetActive(false);
			}

			if (_continueButton != null)
			{
				// Only enabled is cleared here, so the button stops handling input while
				// interactable keeps its earlier value.
				_continueButton.enabled = false;
			}

			// Index 1 makes open start on item 1 instead of the disabled continue button.
			_selectedIndex = 1;
		}
	}

	/// <summary>
	/// ダイアログの表示開始
	/// </summary>
	/// <param name="initIdx">initIdx = index of selection item</param>
	public override void open(int initIdx = 0)
	{
		// initIdx is ignored; the index chosen by init is used instead.
		base.open(_selectedIndex);

		// ダイアログの表示
		if (rootObject != null)
		{
			rootObject.SetActive(true);
		}
	}

	/// <summary>
	/// ダイアログの終了処理
	/// </summary>
	public override void close()
	{
		// 詳細ダイアログの終了
		if (_confirmationDialog != null)
		{
			// Closing the detail dialog first means close also dismisses it if openConfirmation
			// had opened it.
			_confirmationDialog.close();
		}

		base.close();

		// ダイアログ非表示
		if (rootObject != null)
		{
			rootObject.SetActive(false);
		}
	}

	/// <summary>
	/// コンティニュー詳細ダイアログの表示開始
	/// </summary>
	public void openConfirmation()
	{
		// The main dialog's animator object is hidden while the detail dialog is open, and
		// closeConfirmation shows it again.
		UIUtility.setActive(dialogAnimator, false);

		// 詳細ダイアログの表示開始
		if (_confirmationDialog != null)
		{
			_confirmationDialog.open();
		}
	}

	/// <summary>
	/// コンティニュー詳細ダイアログの終了処理
	/// </summary>
	public void closeConfirmation()
	{
		UIUtility.setActive(dialogAnimator, true);

		// 詳細ダイアログの終了
		if (_confirmationDialog != null)
		{
			_confirmationDialog.close();
		}
	}
}
