/*
 * Reads the offline rule selections and writes them into the GameSceneManager parameters.
 * Room-setting mode changes the button navigation and blocks caption updates, and setRuleInfo
 * derives maxPlayer from the team member count.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// GPオフラインルールパネル.
/// </summary>
public class GPOfflineRulePanel : AbstractRuleSelectPanel
{
	/// <summary>
	/// 部屋設定から移動してきたか.
	/// </summary>
	private bool _isSettingRoom = false;

	/// <summary>
	/// ルールセレクトパネルを開く.
	/// </summary>
	/// <param name="prevPanel">前のパネル.</param>
	/// <param name="isSettingRoom">部屋設定からか.</param>
	public void show(PanelButtonSelector prevPanel, bool isSettingRoom)
	{
		// The flag is stored after base.show, so setCaption checks the new mode only from this
		// point on.
		base.show(prevPanel);

		// 部屋設定からなら.
		_isSettingRoom = isSettingRoom;

		// ナビゲーション設定.
		if (_isSettingRoom)
		{
			// 部屋設定時があるので変更.
			setRuleChangeNavigation();
		}
		else
		{
			// 通常に戻す.
			setDefaultNavigation();
		}
	}

	/// <summary>
	/// キャプション設定.
	/// </summary>
	/// <param name="showString">表示する文字列</param>
	public override void setCaption(string showString)
	{
		// While opened from room settings, caption changes are ignored.
		if(caption == null || _isSettingRoom)
		{
			return;
		}
		caption.setStringDirectly(showString);
	}
	
	/// <summary>
	/// ルール情報を設定する.
	/// </summary>
	public void setRuleInfo()
	{
		GameSceneManager gameSceneMgr = SingletonBaseWithGameObject<GameSceneManager>.getInstance();

		GPMapInfoTypedef.RULE_TYPE gpRuleType;

		// GPルール.
		if(tryGetData(RuleDef.RULE_TYPE.GP_RULE, out gpRuleType))
		{
			gameSceneMgr.param.gpRuleParam.ruleType = gpRuleType;
		}

		// GPルールチーム人数.
		int teamMemeberCount;

		if(tryGetData(RuleDef.RULE_TYPE.GP_TEAM_MEMBER_COUNT, out teamMemeberCount))
		{
			gameSceneMgr.param.gpRuleParam.teamMemberCount = teamMemeberCount;
		}

		// 部屋種別.
		byte bufRoomType;
			
		if(tryGetData(RuleDef.RULE_TYPE.ROOM_TYPE, out bufRoomType))
		{
			gameSceneMgr.param.netBattleRoomSetting.roomType = (MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE)bufRoomType;
		}

		// GP用プライベート部屋種別.
		if(tryGetData(RuleDef.RULE_TYPE.GP_PRIVATE_ROOM_TYPE, out bufRoomType))
		{
			gameSceneMgr.param.netBattleRoomSetting.roomType = (MoveSceneParam.NetBattleRoomSetting.ROOM_TYPE)bufRoomType;
		}

		// 最大人数.
		gameSceneMgr.param.multiplayParam.maxPlayer =
			gameSceneMgr.param.gpRuleParam.teamMemberCount * 2;

		// チーム戦.
		gameSceneMgr.param.ruleParam.setRuleFlag(MoveSceneParam.RuleParam.RULE_FLAG.USE_TEAM_BATTLE, true);
	}
}
