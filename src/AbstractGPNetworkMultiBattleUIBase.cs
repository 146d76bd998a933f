/*
 * Adds the networked grand prix parts to the multi-battle UI: localized error and no-opponent
 * dialogs, plus markers for players who disconnect. setDisconnectPlayer marks two icons through
 * _teamSort: the in-battle icon at the player's sorted slot and the result icon in the player's
 * team list. The in-battle icons come in pairs, so swapTeamUI swaps colors within each pair after
 * the base class swaps sides.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// GPネットワーク版のマルチバトルUIベース
/// </summary>
public abstract class AbstractGPNetworkMultiBattleUIBase : AbstractGPMultiBattleUIBase
{
	/// <summary>エラー時に退出するメッセージ</summary>
	public const int ERROR_RETURN_MENU = 119;

	/// <summary>対戦相手がいないメッセージ</summary>
	public const int NO_OPPOSITION = 69;

	/// <summary>
	/// 対戦相手が切断で居ない場合にメニュー画面に戻る画面
	/// </summary>
	[SerializeField]
	private NotificationDialog _errorDialog;

	/// <summary>
	/// 対戦相手が居ない場合に表示される画面
	/// </summary>
	[SerializeField]
	private NotificationDialog _noOppositionDialog;

	/// <summary>
	/// 参加者の接続状況を表すアイコン
	/// </summary>
	[SerializeField]
	private Image[] _disconnectIcons;

	/// <summary>
	/// 赤チームのリザルト表示用の接続状況アイコン
	/// </summary>
	[SerializeField]
	private Image[] _redTeamDisconnectResultIcons;

	/// <summary>
	/// 青チームのリザルト表示用の接続状況アイコン
	/// </summary>
	[SerializeField]
	private Image[] _blueTeamDisconnectResultIcons;

	//================================================================================
	// 関数(public)
	//================================================================================
	/// <summary>
	/// エラー画面を表示する
	/// </summary>
	/// <param name="onClose">エラー画面を閉じるときのコールバック</param>
	public void showErrorDialog(NotificationDialog.OnClose onClose = null)
	{
		if (_errorDialog == null)
		{
			return;
		}

		// The callback is assigned before opening so the dialog runs it on close; passing null
		// clears a callback left from an earlier call.
		_errorDialog.onClose = onClose;
		// ERROR_RETURN_MENU is used as the locale key, so the text comes from LocaleManager's
		// current language.
		_errorDialog.open(UIUtility.getLocaleString(ERROR_RETURN_MENU, LocaleManager.getInstance()));
	}

	/// <summary>
	/// 対戦相手がいないメッセージを表示する
	/// </summary>
	/// <param name="onClose">メッセージが閉じるときのコールバック</param>
	public void showNoOppositionDialog(NotificationDialog.OnClose onClose = null)
	{
		if (_noOppositionDialog == null)
		{
			return;
		}

		_noOppositionDialog.onClose = onClose;
		_noOppositionDialog.open(UIUtility.getLocaleString(NO_OPPOSITION, LocaleManager.getInstance()));
	}

	/// <summary>
	/// プレイヤーの切断状態を更新する
	/// </summary>
	/// <param name="playerIndex">切断したプレイヤーのインデックス</param>
	public void setDisconnectPlayer(int playerIndex)
	{
		// 左右にいる参加者の切断状況の表示
		int sortIndex = _teamSort.getTeamSortIndex(playerIndex);

		// Only alpha is raised to 1 and the icon's RGB tint is kept; a sorted index outside the
		// array is ignored.
		if (_disconnectIcons != null
			&& _disconnectIcons.isValidIndex(sortIndex))
		{
			Image icon = _disconnectIcons[sortIndex];

			if (icon != null)
			{
				Color iconColor = icon.color;
				iconColor.a = 1.0f;
				icon.color = iconColor;
			}
		}

		// リザルト表示用の表示
		int memberIndex;
		MoveSceneParam.GPTeamParam.TEAM_TYPE teamType;

		// If the player cannot be mapped to a team member, only the sorted-slot icon above has
		// been updated.
		if (!_teamSort.getMemberIndex(playerIndex, out memberIndex, out teamType))
		{
			return;
		}

		Image[] teamIcons = null;

		// Team types other than BLUE and RED leave teamIcons null, so no result icon changes.
		switch (teamType)
		{
			case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
				{
					teamIcons = _blueTeamDisconnectResultIcons;
				}
				break;

			case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
				{
					teamIcons = _redTeamDisconnectResultIcons;
				}
				break;
		}

		if (teamIcons != null
			&& teamIcons.isValidIndex(memberIndex))
		{
			Image icon = teamIcons[memberIndex];

			if (icon != null)
			{
				Color iconColor = icon.color;
				iconColor.a = 1.0f;
				icon.color = iconColor;
			}
		}
	}

	/// <summary>
	/// チーム入れ替え画面の切断アイコンをスワップする
	/// 切断アイコンは2つのアイコンをセットに切替しをするので、
	/// 左右を入れ替える関数内でスワップするように変更
	/// </summary>
	public override void swapTeamUI()
	{
		base.swapTeamUI();

		if (_disconnectIcons == null)
		{
			return;
		}

		// Icons are treated as pairs (0,1), (2,3) and so on by stepping i over odd indices; with 5
		// icons, pairs 0-1 and 2-3 swap and icon 4 is left alone. Only colors move, so the alpha
		// set by setDisconnectPlayer moves with them.
		for (int i = 1; i < _disconnectIcons.Length; i += 2)
		{
			Image up = _disconnectIcons[i - 1];
			Image down = _disconnectIcons[i];

			// A pair with a missing Image is skipped whole rather than half-swapped.
			if (up == null
				|| down == null)
			{
				continue;
			}

			UnityEngine.Color temp = up.color;

			up.color = down.color;
			down.color = temp;
		}
	}

	/// <summary>
	/// メニュー選択確認画面の決定ボタンが選択された際に実行される。
	/// </summary>
	public override void onDecideConfirmationDialog()
	{
		// Replaces the base handling without calling it, so the decision goes out as an
		// interaction message.
		sendInteractionMsg(INTERACTION_MSG.BACK_TO_READY);
	}
	//================================================================================
	// 関数(protected)
	//================================================================================
	/// <summary>
	/// ぽーず画面の再表示を行う
	/// </summary>
	protected override void updatePauseUI()
	{
		updateUI();
	}
}
