using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of the game's dialogs. open shows the dialog through its animator's IsActive flag and
/// selects one of its items for input; close clears the flag and gives the selection back. A
/// dialog with no animator is shown and hidden by activating its GameObject. The UI sounds come
/// from AbstractUIBase.
/// </summary>
public class Dialog : AbstractUIBase
{
	//--------------------------------------------------
	// 変数
	//--------------------------------------------------
	/// <summary>ダイアログのルート</summary>
	[SerializeField]
	private GameObject	_rootObject		= null;

	/// <summary>ダイアログの Animator</summary>
	[SerializeField]
	private Animator	_dialogAnimator	= null;

	/// <summary>選択項目 (open の initIdx で選ぶ)</summary>
	[SerializeField]
	private GameObject[]	_selectObjects	= null;

	private bool		_isOpen			= false;

	/// <summary>The selection before open, given back on close</summary>
	private GameObject	_returnObject	= null;

	//--------------------------------------------------
	// プロパティ
	//--------------------------------------------------
	/// <summary>The root of the dialog's contents.</summary>
	protected GameObject rootObject { get { return _rootObject; } }

	/// <summary>The animator that shows and hides the dialog.</summary>
	protected Animator dialogAnimator { get { return _dialogAnimator; } }

	/// <summary>True from open until close.</summary>
	public bool isOpen { get { return _isOpen; } }

	/// <summary>True once the dialog is open and its opening animation has played through.</summary>
	public bool isOpenIdle { get { return _isOpen && isAnimatorIdle(); } }

	/// <summary>True once the dialog is closed and its closing animation has played through.</summary>
	public bool isCloseIdle { get { return !_isOpen && isAnimatorIdle(); } }

	//--------------------------------------------------
	// メソッド
	//--------------------------------------------------
	/// <summary>
	/// Sets the items that open selects from (the scene's set-up).
	/// </summary>
	public void setSelectObjects( params GameObject[] selectObjects )
	{
		_selectObjects = selectObjects;
	}

	/// <summary>
	/// Opens the dialog and selects the item at initIdx (index of selection item); an index with
	/// no item leaves the selection as it is.
	/// </summary>
	public virtual void open( int initIdx = 0 )
	{
		EventSystem eventSystem = EventSystem.current;
		if( eventSystem != null && !_isOpen )
		{
			_returnObject = eventSystem.currentSelectedGameObject;
		}
		_isOpen = true;

		if( !gameObject.activeSelf )
		{
			gameObject.SetActive( true );
		}
		UIUtility.setActive( _dialogAnimator, true );

		if( eventSystem != null && _selectObjects != null && _selectObjects.isValidIndex( initIdx ) && _selectObjects[initIdx] != null )
		{
			eventSystem.SetSelectedGameObject( _selectObjects[initIdx] );
		}
	}

	/// <summary>
	/// Closes the dialog. Its animator plays the closing; with no animator the GameObject is
	/// deactivated. A selection inside the dialog goes back to the one before open.
	/// </summary>
	public virtual void close()
	{
		_isOpen = false;

		EventSystem eventSystem = EventSystem.current;
		if( eventSystem != null && eventSystem.currentSelectedGameObject != null && eventSystem.currentSelectedGameObject.GetComponentInParent<Dialog>() == this )
		{
			eventSystem.SetSelectedGameObject( _returnObject );
		}

		if( _dialogAnimator == null )
		{
			gameObject.SetActive( false );
			return;
		}
		UIUtility.setActive( _dialogAnimator, false );
	}

	//--------------------------------------------------
	// メソッド(private)
	//--------------------------------------------------
	/// <summary>
	/// Whether the animator has settled: not in a transition, and its current state played to
	/// the end. An animator that is missing, inactive or plays no state has nothing to wait for.
	/// </summary>
	private bool isAnimatorIdle()
	{
		if( _dialogAnimator == null || !_dialogAnimator.isActiveAndEnabled )
		{
			return true;
		}
		if( _dialogAnimator.IsInTransition( 0 ) )
		{
			return false;
		}
		AnimatorStateInfo stateInfo = _dialogAnimator.GetCurrentAnimatorStateInfo( 0 );
		return stateInfo.shortNameHash == 0 || stateInfo.normalizedTime >= 1f;
	}
}
