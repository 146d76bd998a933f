/*
 * Extends the main-menu UI with a rotating cursor and a story entry. init starts a CoroutineWorker
 * on this component, and setCursor hands that worker a short rotation coroutine for the chosen
 * angle. Awake hides the Local multiplayer button by its scene path and relinks the Offline and
 * Online buttons' navigation around it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// メインメニューシーンのUIロジッククラス.
/// </summary>
public class MainMenuUI : AbstractMainMenuUI {
	/// <summary>
	/// アニメーション時間.
	/// </summary>
	private const float DURATION = 0.1f;

	/// <summary>
	/// Object rotated about z by cursorMove.
	/// </summary>
	[SerializeField] private GameObject _cursor;

	/// <summary>
	/// カーソルの角度配列.
	/// </summary>
	[SerializeField] private float[] _cursorAngles;


	//============================================
	// private members
	//============================================
	/// <summary>
	/// コルーチンクラスのインスタンス.
	/// </summary>
	private CoroutineWorker _worker = new CoroutineWorker();


	//============================================
	// public methods
	//============================================
	/// <summary>
	/// 初期化.
	/// </summary>
	/// <param name="scene">呼び出し元のシーンクラス.</param>
	public override void init( AbstractMainMenuScene scene ) {
		base.init( scene );

		// The worker is started here, before setCursor can hand it work. base.init runs first so
		// that the scene reference is already set.
		_worker.start( this );
	}


	/// <summary>
	/// ストーリー画面に遷移する.
	/// </summary>
	public void moveToStory() {
		if ( _scene == null ) {
			return;
		}
		_scene.moveToStory();
	}


	/// <summary>
	/// カーソルのポップアップ角度を指定する.
	/// </summary>
	/// <param name="angleIndex">角度指定インデックス.</param>
	public void setCursor( int angleIndex ) {
		// A missing array or an out-of-range index is ignored. For example, index 3 with a
		// three-entry array does nothing.
		if ( _cursorAngles == null || !_cursorAngles.isValidIndex( angleIndex ) ) {
			return;
		}

		// Each call passes a new coroutine that rotates from the cursor's current angle to the
		// chosen one over DURATION, 0.1 seconds.
		_worker.setWork( this.cursorMove( _cursorAngles[angleIndex], DURATION ) );
	}


	//============================================
	// private methods
	//============================================
	// ★UI側で見せ方の調整
	private void Awake ()
	{
		Navigation modNav, naviInScript;
        // Absolute hierarchy path. If the scene layout differs, Find returns null and the whole
        // adjustment is skipped.
        string path = "/MainMenu/UIRoot/Canvas/MovableObjects/MultiMenu/";
		GameObject localButton;
		localButton = GameObject.Find(path + "Local" );
        if (localButton != null)
        {
            // Deactivates the outer Local object, then takes its child button to read the
            // navigation it had.
            localButton.SetActive(false);
            localButton = localButton.transform.Find("Local").gameObject;
            Button localBtnComp = localButton.GetComponent<Button>();
            GameObject anotherButton;
            anotherButton = GameObject.Find(path + "Offline/Offline");
            if (anotherButton != null)
            {
                Button offlineBtnComp = anotherButton.GetComponent<Button>();
                modNav = offlineBtnComp.navigation;
                naviInScript = localBtnComp.navigation;
                // Navigation is a struct, so the copy is edited and then written back. Offline's
                // down link now points where Local's did, so navigation skips the hidden button.
                // Online's up link below mirrors this.
                modNav.selectOnDown = naviInScript.selectOnDown;
                offlineBtnComp.navigation = modNav;
            }
            anotherButton = GameObject.Find(path + "Online/Online");
            if (anotherButton != null)
            {
                Button onlineBtnComp = anotherButton.GetComponent<Button>();
                modNav = onlineBtnComp.navigation;
                naviInScript = localBtnComp.navigation;
                modNav.selectOnUp = naviInScript.selectOnUp;
                onlineBtnComp.navigation = modNav;
            }
        }
    }


    /// <summary>
    /// カーソルの移動アニメーション.
    /// </summary>
    /// <param name="targetAngle">移動先の角度.</param>
    /// <param name="duration">アニメーションの時間.</param>
    private IEnumerator cursorMove( float targetAngle, float duration ) {
		if ( _cursor == null ) {
			yield break;
		}

		// Only z changes. x and y keep the values read here at the start.
		Vector3 eulerAngle = _cursor.transform.eulerAngles;
		float startAngle = eulerAngle.z;
		float elapsedTime = 0f;
		
		while ( elapsedTime < duration ) {	
			elapsedTime += Time.deltaTime;
			float elapsedRatio = elapsedTime / duration;
			// LerpAngle takes the short way round and clamps the ratio to 1, so the last frame
			// lands exactly on the target. For example, start 350, target 10 and ratio 0.5 give
			// 360, which is the same as 0.
			float angle = Mathf.LerpAngle(  startAngle, targetAngle, elapsedRatio );
			eulerAngle.z = angle;
			_cursor.transform.eulerAngles = eulerAngle;
			
			yield return null;
		}
	} 
}
