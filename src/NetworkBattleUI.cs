/// <summary>
/// ネットワークバトルに関するUIクラス
/// </summary>
public class NetworkBattleUI : LocalBattleUI
{
	/// <summary>
	/// UI状態名
	/// </summary>
	private struct NETWORK_UI_STATE
	{
		// 待機状態
		public const string WAIT = "wait";
		// プレイヤーのネームを表示するだけの状態
		public const string DISP_NAME = "dispName";
		// メイン状態
		public const string MAIN = "main";
		// ポーズ
		public const string PAUSE = "pause";
	}

	/// <summary>
	/// Locale string id looked up for the error dialog's message.
	/// </summary>
	public const int ERROR_RETURN_MENU = 119;
	/// <summary>
	/// Locale string id looked up for the no-opposition dialog's message.
	/// </summary>
	public const int NO_OPPOSITION = 69;

	[UnityEngine.SerializeField]
	private NotificationDialog _errorDialog = null;
	[UnityEngine.SerializeField]
	private NotificationDialog _noOppositionDialog = null;

	// プレイヤーの名前を表示する時間
	private const float DISP_PLAYER_NAME_TIME = 5.0f;

	// プレイヤーのネームを表示するだけの状態に遷移する時間
	private float _dispPlayerNameTime = 0.0f;

	/// <summary>
	/// プレイヤーインデックスの配列で初期化する
	/// </summary>
	/// <param name="playerIndices">参加しているプレイヤーのインデックス一覧</param>
	/// <param name="enablePausePlayers">ポーズを有効にするプレイヤー</param>
	/// <param name="player">プレイヤー</param>
	/// <param name="revengeCart">リベンジカート</param>
	/// <param name="winNum">勝利数</param>
	/// <param name="timer">タイマー</param>
	/// <param name="isTimeLimited">タイマーが有効かのフラグ</param>
	/// <param name="camera">カメラ</param>
	public override void init(int[] playerIndices, int[] enablePausePlayers, PlayerController player, RevengeCartController revengeCart, int winNum, Timer timer,
		bool isTimeLimited, BattleCameraController camera, IHandle comHdl, IHandle comUIHdl)
	{
		if (_namePlatesUI != null)
		{
			// Set before base.init so any name-plate reset done during it treats names as shown.
			_namePlatesUI.setShowNameFlag(true);
		}

		base.init(
			playerIndices,
			enablePausePlayers,
			player,
			revengeCart,
			winNum,
			timer,
			isTimeLimited,
			camera,
			comHdl,
			comUIHdl
		);

		// Starts the name display window after the base setup; changeMainState reads it to choose
		// between DISP_NAME and MAIN.
		_dispPlayerNameTime = DISP_PLAYER_NAME_TIME;
	}

	public override void changeMainState()
	{

		// Example: right after init with 5.0 seconds left this enters DISP_NAME; once execDispName
		// has run the timer to zero or below, MAIN is chosen.
		if (_dispPlayerNameTime > 0.0f)
		{
			fsm.setState(NETWORK_UI_STATE.DISP_NAME);
		}
		else
		{
			fsm.setState(NETWORK_UI_STATE.MAIN);
		}
	}

	/// <summary>
	/// ネームプレートのリセット
	/// </summary>
	public override void resetNamePlates()
	{
		// Restarts the full name window, so the next changeMainState or return from pause shows
		// names again.
		_dispPlayerNameTime = DISP_PLAYER_NAME_TIME;

		if (_namePlatesUI == null)
		{
			return;
		}

		_namePlatesUI.setShowNameFlag(true);

		// 参加プレイヤー分のネームプレートを表示
		_namePlatesUI.resetNamePlates(playerIndices);
	}

	/// <summary>
	/// プレイヤー名を設定する
	/// </summary>
	/// <param name="playerIndex">プレイヤーのインデックス</param>
	/// <param name="playerName">プレイヤー名</param>
	/// <param name="localeKey">言語情報</param>
	public void setPlayerName(int playerIndex, string playerName, string localeKey)
	{
		if (_cockpitPlayersUI != null)
		{
			// The name goes to both the cockpit display and the floating name plates.
			_cockpitPlayersUI.setPlayerName(playerIndex, playerName, localeKey);
		}
		if (_namePlatesUI != null)
		{
			_namePlatesUI.setPlayerName(playerIndex, playerName, localeKey);
		}
	}

	public void showErrorDialog(NotificationDialog.OnClose onClose = null)
	{
		if (_errorDialog == null)
		{
			return;
		}

		// The handler is replaced on every open; passing null drops the previous one.
		_errorDialog.onClose = onClose;
		_errorDialog.open(UIUtility.getLocaleString(ERROR_RETURN_MENU, SingletonBase<LocaleManager>.getInstance()));
	}

	public void showNoOppositionDialog(NotificationDialog.OnClose onClose = null)
	{
		if (_noOppositionDialog == null)
		{
			return;
		}

		_noOppositionDialog.onClose = onClose;
		_noOppositionDialog.open(UIUtility.getLocaleString(NO_OPPOSITION, SingletonBase<LocaleManager>.getInstance()));
	}

	public void closeNoOppositionDialog()
	{
		if (_noOppositionDialog != null)
		{
			// Clearing the handler first means no handler from an earlier showNoOppositionDialog
			// stays attached when close() runs.
			_noOppositionDialog.onClose = null;
			_noOppositionDialog.close();
		}
	}

	private void Start()
	{
		// Registers the four UI states as (name, entry, exec, exit); only MAIN and PAUSE have
		// entry handlers, and only PAUSE has an exit handler.
		fsm.init(new IFsmState[]
		{
			new FsmState(
				NETWORK_UI_STATE.WAIT,
				null,
				execWait,
				null
			),
			new FsmState(
				NETWORK_UI_STATE.DISP_NAME,
				null,
				execDispName,
				null
			),
			new FsmState(
				NETWORK_UI_STATE.MAIN,
				entryMain,
				execMain,
				null
			),
			new FsmState(
				NETWORK_UI_STATE.PAUSE,
				entryPause,
				execPause,
				exitPause
			),
		});
	}

	protected override void setWinnerName(MoveSceneParam.MultiplayParam.PlayerParam playerParam, int playerIndex)
	{
		string playerName = playerParam.playerName;
		// The player's stored language is turned into a language code so the winner name is
		// rendered for that locale.
		string localeKey = LocaleManager.toLanguageCode(playerParam.playerNameLang);
		UIUtility.setLocaleName(winnerText, playerIndex, playerName, localeKey, SingletonBase<LocaleManager>.getInstance());

	}

	protected override FsmSystem.ACTION execWait(FsmSystem fsm)
	{
		return base.execWait(fsm);
	}

	/// <summary>
	/// プレイヤーのネームのみを表示する状態の更新
	/// </summary>
	/// <param name="fsm"></param>
	/// <returns></returns>
	private FsmSystem.ACTION execDispName(FsmSystem fsm)
	{
		// While the error dialog is open the update stops here, so the name timer does not count
		// down and the main UI is not updated.
		if (_errorDialog.isOpen)
		{
			return FsmSystem.ACTION.END;
		}

		_dispPlayerNameTime -= SingletonBase<TimeAdapter>.getInstance().deltaTime;

		// The main-state update still runs every frame, so the battle UI keeps working while names
		// are shown.
		base.execMain(fsm);

		if (_dispPlayerNameTime > 0.0f)
		{
			return FsmSystem.ACTION.END;
		}

		// At 60 frames per second the 5.0-second window lasts about 300 frames before fsm.next()
		// is called and CONTINUE is returned.
		fsm.next();

		return FsmSystem.ACTION.CONTINUE;
	}

	private void entryMain(FsmSystem fsm)
	{
		if (_namePlatesUI != null)
		{
			// The flag goes off before the calls below, so setActiveNamePlates hides every
			// targeted name and setActivePlates shows plates only in team battles, starting their
			// arrow animations because the names are hidden.
			_namePlatesUI.setShowNameFlag(false);
			// ゲーム開始時に表示されているネームプレートを非表示にする
			_namePlatesUI.setActiveNamePlates(false);
			_namePlatesUI.setActivePlates(true);
		}
	}

	protected override FsmSystem.ACTION execMain(FsmSystem fsm)
	{
		// Main and pause updates are both held while the error dialog is open.
		if (_errorDialog.isOpen)
		{
			return FsmSystem.ACTION.END;
		}

		return base.execMain(fsm);
	}

	protected override FsmSystem.ACTION execPause(FsmSystem fsm)
	{
		if (_errorDialog.isOpen)
		{
			return FsmSystem.ACTION.END;
		}

		return base.execPause(fsm);
	}

	protected override void backFromPause()
	{
		// Returning from pause resumes the name window if time remains, because the countdown only
		// runs in DISP_NAME.
		if (_dispPlayerNameTime > 0.0f)
		{
			fsm.setState(NETWORK_UI_STATE.DISP_NAME);
		}
		else
		{
			fsm.setState(NETWORK_UI_STATE.MAIN);
		}

	}
}
