/*
 * Abstract MonoBehaviour base for UI components. It gives subclasses the serialized scale
 * controller and shared UI sound effects played through UIUtility. It also plays the cursor sound
 * when movement input lands on a new object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

/**
 * UI基底クラス
 * /brief UI基底クラス
 */
public abstract class AbstractUIBase : MonoBehaviour
{

	[SerializeField] UIScaleController _uiscaleController;

	protected UIScaleController	uiScaleController {
		get { return _uiscaleController; }
	}

	/** 移動カーソルを再生 */
	public void	playMoveCurosorSE()
	{
		UIUtility.playUISE("SE_sys_cmn_02");
	}

	/** 決定SEを再生 */
	public void	playSubmitSE()
	{
		UIUtility.playUISE("SE_sys_cmn_00");
	}

	/** キャンセルSEを再生 */
	public void playCancelSE()
	{
		UIUtility.playUISE("SE_sys_cmn_01");
	}

	/** 選択肢に無い選択肢 */
	public void playInactiveSE()
	{
		UIUtility.playUISE("SE_sys_cmn_03");
	}

	// 移動入力
	public void onMoveInput(GameObject gameObject)
	{
		EventSystem evsys = EventSystem.current;
		if (evsys == null) {
			return;
		}

		GameObject selectedObj = evsys.currentSelectedGameObject;
		// Comparing against the current selection keeps a move onto the already selected object
		// silent. Without an EventSystem, nothing plays.
		if (gameObject != selectedObj) {
			playMoveCurosorSE();
		}
	}

}
