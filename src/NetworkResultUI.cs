/*
 * Extends ResultUI for networked play with an error dialog and a forced room-exit dialog, both
 * filled with localized text looked up by numeric id. It also overrides how player rows and the
 * winner name are filled, so each name is shown in the language recorded for that player rather
 * than the local one.
 */
using UnityEngine;
using UnityEngine.UI;

public class NetworkResultUI : ResultUI
{
	/// <summary>
	/// new hides the base class's constant of the same name; showErrorDialog passes this value,
	/// 119, as the locale string id.
	/// </summary>
	new public const int ERROR_RETURN_MENU = 119;

	private struct MESSAGE
	{
		// DLG強制部屋退室
		public const int DIALOG_FORCE_EXIT_ROOM = 200;
	}

	//------------------------------------------------------------------------
	// メンバ(SerializeField)
	//------------------------------------------------------------------------
	[SerializeField]
	private NotificationDialog _errorDialog	= null;
	[SerializeField]
	private NotificationDialog _exitRoomMessage	= null;

	//============================================================================================
	/*!
		@brief	エラーダイアログを開く
	*/
	//============================================================================================
	public void showErrorDialog(NotificationDialog.OnClose onClose = null)
	{
		// With no dialog assigned in the inspector nothing opens and onClose is never invoked, so
		// callers cannot count on the callback firing.
		if (_errorDialog == null)
			return;

		// クローズコールバック設定
		_errorDialog.onClose = onClose;

		// エラーダイアログを開く
		_errorDialog.open(UIUtility.getLocaleString((int)ERROR_RETURN_MENU, LocaleManager.getInstance()));
	}

	//============================================================================================
	/*!
		@brief	強制退室DLGを開く
	*/
	//============================================================================================
	public void showExitRoomMessage()
	{
		// The isOpen check keeps a repeated call from reopening the dialog that is already
		// showing.
		if (_exitRoomMessage != null && !_exitRoomMessage.isOpen)
		{
			// DLG強制部屋退室
			_exitRoomMessage.open(UIUtility.getLocaleString((int)MESSAGE.DIALOG_FORCE_EXIT_ROOM, LocaleManager.getInstance()));
		}
	}

	//============================================================================================
	/*!
		@brief	強制退室DLGを閉じる
	*/
	//============================================================================================
	public void closeExitRoomMessage()
	{
		if (_exitRoomMessage != null && _exitRoomMessage.isOpen)
		{
			_exitRoomMessage.close();
		}
	}

	//==============================================================================
	// protected
	//==============================================================================

	//============================================================================================
	/*!
		@brief	プレイヤー情報表示
	*/
	//============================================================================================
	override protected void setPlayerInfo(ResultPlayerInfo playerInfo, MoveSceneParam.MultiplayParam.PlayerParam playerParam, int ranking, int playerNum)
	{
		// A missing row is skipped; otherwise the player's own name language is converted to a
		// language code so the name renders in that player's language.
		if (playerInfo == null)
			return;

		//---------------------------------
		// プレイヤー情報セット
		//---------------------------------
		playerInfo.setInfo(playerParam, ranking, playerNum, LocaleManager.toLanguageCode(playerParam.playerNameLang));
	}

	//============================================================================================
	/*!
		@brief	勝利者名セット
	*/
	//============================================================================================
	override protected void setWinnerName(int winnerNum)
	{
		var gameSceneMgr	= SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		var winnerName		= string.Empty;
		// Defaults are an empty name in the local language code, which stay in effect when
		// winnerNum is not a valid index into playerParams.
		var lang			= LocaleManager.getLanguageCode();

		// 名前が有効な場合は名前変更
		if(gameSceneMgr.param.multiplayParam.playerParams.isValidIndex(winnerNum))
		{
			// A valid index replaces both the name and the language with that player's recorded
			// values.
			var winner		= gameSceneMgr.param.multiplayParam.playerParams[winnerNum];
			winnerName		= winner.playerName;
			lang			= LocaleManager.toLanguageCode(winner.playerNameLang);
		}

		//------------------------------------
		// 名前セット
		//------------------------------------
		UIUtility.setLocaleName(this.winnerName, winnerNum, winnerName, lang, LocaleManager.getInstance());
	}
}
