/*
 * Fills the per-player panels of the multi-battle screen and forwards per-player updates (name,
 * win count, death state, character icon) to each panel's LocalBattlePlayerUI, addressed by player
 * index. init runs in two passes. The first initializes the win display for the requested players.
 * The second styles each slot from the scene's multiplayer player parameters and the team info
 * table. Out-of-range indices and missing components are skipped silently, so calls for players
 * without a panel do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// マルチバトルの画面にある4人分のプレイヤー情報（名前, 獲得勝利ポイント）を表示するクラス
/// </summary>
public class CockpitPlayersUI : AbstractCockpitPlayersUI
{
	/// <summary>プレイヤーのUIリスト</summary>
	[SerializeField]
	private PlayerUI[] _playerUIs;

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="playerIndices">表示するプレイヤーインデックスリスト</param>
	/// <param name="winNum">獲得勝利数</param>
	/// <param name="comHdl">ゲーム用hdl</param>
	/// <param name="comUIHdl">UI用hdl</param>
	public override void init(int[] playerIndices, int winNum, IHandle comHdl, IHandle comUIHdl)
	{
		// 勝利ポイントの表示を初期化
		if (_playerUIs == null || playerIndices == null)
		{
			return;
		}

		GameSceneManager instance = GameSceneManager.getInstance();

		// Whether team battle is on decides both which team info row is used and whether team
		// frames and icons are applied.
		bool enableTeam = instance.param.ruleParam.getRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE);

		for (int i = 0; i < playerIndices.Length; i++)
		{
			int playerIndex = playerIndices[i];

			// Entries of playerIndices are used directly as slot numbers; for example {0, 2}
			// initializes only slots 0 and 2, and a value past the array is skipped.
			if (!_playerUIs.isValidIndex(playerIndex))
			{
				continue;
			}

			LocalBattlePlayerUI playerUI = _playerUIs[playerIndex].localBattlePlayerUI;
			if (playerUI == null)
			{
				continue;
			}

			playerUI.init(winNum);
		}

		// Without player parameters the win displays are initialized, but no slot gets team colors
		// or frames.
		if (instance.param.multiplayParam.playerParams == null)
		{
			return;
		}

		ResourceManager resource = ResourceManager.getInstance();
		TeamInfoDataTable teamInfos = CharacterDataManager.getInstance().teamInfos;

		// Slots 0 to 7 are visited, but only those valid in both the player parameter list and
		// _playerUIs are styled.
		for (int i = 0; i < 8; i++)
		{
			// プレイヤー情報が正常かどうか判定
			if (!instance.param.multiplayParam.playerParams.isValidIndex(i)
				|| !_playerUIs.isValidIndex(i))
			{
				continue;
			}

			PlayerUI playerUI = _playerUIs[i];

			int teamType = 0;

			if (!enableTeam)
			{
				// With team battle off, every slot takes its name color from team info 6 and the
				// team icon is hidden.
				teamType = 6;

				if (playerUI.teamIcon != null)
				{
					playerUI.teamIcon.enabled = false;
				}
			}
			else
			{
				// マルチ用パラメータを取得
				MoveSceneParam.MultiplayParam.PlayerParam param = instance.param.multiplayParam.playerParams[i];

				// A player with team -1 is skipped entirely and keeps its existing colors, frame
				// and icon.
				if (param.team == -1)
				{
					continue;
				}

				teamType = param.team;
			}

			if (teamInfos == null)
			{
				continue;
			}

			TeamInfoDataTable.TeamInfoData teamInfo = teamInfos.getTeamInfoData(teamType);

			if (teamInfo == null)
			{
				continue;
			}

			// チーム情報に切り替え
			if (playerUI.playerNameImage != null)
			{
				playerUI.playerNameImage.color = teamInfo.nameColor;
			}

			if (playerUI.playerNameText != null)
			{
				playerUI.playerNameText.color = teamInfo.nameColor;
			}

			// With team battle off the slot stops here, so name colors change but frame and icon
			// sprites do not.
			if (!enableTeam)
			{
				continue;
			}

			if (playerUI.backGround != null)
			{
				// Left and right panels each take their own frame asset from the team info through
				// comUIHdl; any other position keeps its sprite.
				switch (playerUI.uiPosition)
				{
					case UI_POSITION.LEFT:
						playerUI.backGround.sprite = resource.getAsset<Sprite>(comUIHdl, teamInfo.leftBpFrame);
						break;

					case UI_POSITION.RIGHT:
						playerUI.backGround.sprite = resource.getAsset<Sprite>(comUIHdl, teamInfo.rightBpFrame);
						break;

					default:
						break;
				}
			}

			if (playerUI.teamIcon != null)
			{
				playerUI.teamIcon.sprite = resource.getAsset<Sprite>(comUIHdl, teamInfo.teamIcon);
				// SetNativeSize resizes the Image to the newly assigned sprite's own size.
				playerUI.teamIcon.SetNativeSize();
			}
		}
	}

	/// <summary>
	/// プレイヤー名を変更
	/// </summary>
	/// <param name="playerIndex">プレイヤーのインデックス</param>
	/// <param name="playerName">プレイヤー名</param>
	public override void setPlayerName(int playerIndex, string playerName)
	{
		if (_playerUIs == null || !_playerUIs.isValidIndex(playerIndex))
		{
			return;
		}

		var player = _playerUIs[playerIndex];

		if (player.playerNameText != null)
		{
			player.playerNameText.text = playerName;
		}
	}

	/// <summary>
	/// プレイヤー名をローカライズ対応で変更
	/// </summary>
	/// <param name="playerIndex">プレイヤーのインデックス</param>
	/// <param name="playerName">プレイヤー名</param>
	/// <param name="localeKey">プレイヤー名のローカライズキー</param>
	public override void setPlayerName(int playerIndex, string playerName, string localeKey)
	{
		if (_playerUIs == null || !_playerUIs.isValidIndex(playerIndex))
		{
			return;
		}

		var player = _playerUIs[playerIndex];

		if (player.playerNameText != null)
		{
			// The localized variant hands the player index, name and locale key to
			// UIUtility.setLocaleName instead of writing the name directly.
			UIUtility.setLocaleName(player.playerNameText, playerIndex, playerName, localeKey, LocaleManager.getInstance());
		}
	}

	/// <summary>
	/// 勝利ポイントの変更
	/// </summary>
	/// <param name="playerIndex">プレイヤーのインデックス</param>
	/// <param name="value">勝利ポイント</param>
	public override void setWinUI(int playerIndex, int value)
	{
		// Like the other per-player setters, an index outside _playerUIs or a panel without
		// LocalBattlePlayerUI makes the call a no-op.
		if (_playerUIs == null || !_playerUIs.isValidIndex(playerIndex))
		{
			return;
		}

		LocalBattlePlayerUI playerUI = _playerUIs[playerIndex].localBattlePlayerUI;

		if (playerUI == null)
		{
			return;
		}

		playerUI.setWinUI(value);
	}

	/// <summary>
	/// 死亡時ＵＩの表示
	/// </summary>
	/// <param name="playerIndex">表示対象のプレイヤーのインデックス</param>
	public override void dispDeathUI(int playerIndex)
	{
		if (_playerUIs == null || !_playerUIs.isValidIndex(playerIndex))
		{
			return;
		}

		LocalBattlePlayerUI playerUI = _playerUIs[playerIndex].localBattlePlayerUI;

		if (playerUI == null)
		{
			return;
		}

		playerUI.dispDeathUI();
	}

	/// <summary>
	/// 死亡時ＵＩを非表示に戻す
	/// </summary>
	/// <param name="playerIndex">非表示にするプレイヤーのインデックス</param>
	public override void resetDeathUI(int playerIndex)
	{
		if (_playerUIs == null || !_playerUIs.isValidIndex(playerIndex))
		{
			return;
		}

		LocalBattlePlayerUI playerUI = _playerUIs[playerIndex].localBattlePlayerUI;

		if (playerUI == null)
		{
			return;
		}

		playerUI.resetDeathUI();
	}

	/// <summary>
	/// 全てのプレイヤーの死亡時ＵＩを非表示に戻す
	/// </summary>
	public override void resetAllDeathUIs()
	{
		if (_playerUIs == null)
		{
			return;
		}

		// Every panel is reset, whether or not init initialized it.
		for (int i = 0; i < _playerUIs.Length; i++)
		{
			LocalBattlePlayerUI playerUI = _playerUIs[i].localBattlePlayerUI;

			if (playerUI == null)
			{
				continue;
			}

			playerUI.resetDeathUI();
		}
	}

	/// <summary>
	/// キャラクターのアイコンを変更する
	/// </summary>
	/// <param name="playerIndex">プレイヤーのインデックス</param>
	/// <param name="icon">アイコン(死亡前)</param>
	/// <param name="deadIcon">アイコン(死亡時)</param>
	public override void setCharacterIcon(int playerIndex, Sprite icon, Sprite deadIcon)
	{
		if (_playerUIs == null || !_playerUIs.isValidIndex(playerIndex))
		{
			return;
		}

		LocalBattlePlayerUI playerUI = _playerUIs[playerIndex].localBattlePlayerUI;

		if (playerUI == null)
		{
			return;
		}

		playerUI.setCharacterIcon(icon, deadIcon);
	}
	//================================================================================
	// プライベートクラス(private)
	//================================================================================
	/// <summary>
	/// プレイヤーのUI情報
	/// </summary>
	[System.Serializable]
	private struct PlayerUI
	{
		/// <summary>プレイヤーのUI情報</summary>
		public LocalBattlePlayerUI localBattlePlayerUI;

		/// <summary>表示位置</summary>
		public UI_POSITION uiPosition;

		/// <summary>プレイヤー名の背景</summary>
		public Image backGround;

		/// <summary>プレイヤー名</summary>
		public uGUITextCustom playerNameText;

		/// <summary>プレイヤー名の背景</summary>
		public Image playerNameImage;

		/// <summary>チームアイコン</summary>
		public Image teamIcon;

		/// <summary>ボイスチャットで発言しているときに表示するスピーカーアイコン</summary>
		public Image voiceChatSpeakerIcon;
	}

	/// <summary>
	/// プレイヤーUIの表示位置種別
	/// </summary>
	private enum UI_POSITION
	{
		/// <summary>左</summary>
		LEFT,
		/// <summary>右</summary>
		RIGHT,
	}
}
