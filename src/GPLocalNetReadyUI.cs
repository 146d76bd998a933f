/*
 * Turns each button callback from the network-ready screens into one INTERACTION_MSG value and
 * forwards it, with an optional parameter object, to a single registered receiver. With no
 * receiver registered, the message is dropped. Only the room-search-result choice carries data:
 * the chosen list index, wrapped in SelectedRoomInfoParam. Separately, the serialized RuleInfo
 * struct fills the rule, member-count and stage Text labels. initRuleInfo has to run before
 * setBattleSetting, because until then the rule and member lookups are null and only the stage
 * label gets written.
 */
using static MoveSceneParam;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 対戦をしないネットワークプレイ(ネットワークに繋ぐ)に関するUIの管理
/// 
/// シーン
/// 　GameScene
/// オブジェクト
/// 　GPNetworkReadyRoot
/// 
/// </summary>
public partial class GPLocalNetReadyUI : AbstractGPNetworkReadyUI
{
	#region インタラクションメッセージ
	/// <summary>
	/// インタラクションメッセージ受け取り用インターフェース
	/// </summary>
	public interface IInteractionMsgReceiver
	{
		/// <summary>
		/// 引数は一応定義しておく
		/// </summary>
		/// <param name="msg">Message.</param>
		/// <param name="param">Parameter.</param>
		void onInteractionMsg(INTERACTION_MSG msg, IInteractionMsgParam param = null);
	}
	/// <summary>
	/// Marker interface with no members; a receiver casts it to the concrete type it expects for
	/// the message, such as SelectedRoomInfoParam.
	/// </summary>
	public interface IInteractionMsgParam {}

	/// <summary>
	/// インタラクションメッセージ
	/// </summary>
	public enum INTERACTION_MSG : int
	{
		/// <summary>
		/// Values are consecutive ints starting at 0, so inserting a member in the middle renumbers
		/// every later one.
		/// </summary>
		UTILITY_01 = 0,					//ユーティリティ01のボタン
		BACK_TO_MAIN_MENU,				//メインメニューに戻る
		SELECT_CREATE_ROOM,				//部屋を作る
		SELECT_SEARCH_ROOM,				//部屋を探す
		DECIDE_RULE_SETTING,			//ルールを確定した
		CANCEL_RULE_SETTING,			//ルール設定を辞めた
		DECIDE_STAGE_SELECT,			//ステージを決定した
		CANCEL_STAGE_SELECT,			//ステージ選択を辞めた
		DECIDE_INPUT_ROOM_NUMBER,		//部屋番号を決定した
		CANCEL_INPUT_ROOM_NUMBER,		//部屋番号を入力するのを辞めた
		DECIDE_ROOM_SEARCH_RESULTS,		//検索結果一覧から入りたい部屋を選んだ
		CANCEL_ROOM_SEARCH_RESULTS,		//検索結果一覧から入りたい部屋を選ぶのを辞めた
		DECIDE_ROOM_NOT_FOUND,			//部屋が見つからなかったので、もう一度探すをする
		DECIDE_STATION_CONNECT_SETTING_ONE_CONTROLLER,		//接続する人数設定(1コンセント)
		DECIDE_STATION_CONNECT_SETTING_MULTI_CONTROLLER,	//接続する人数設定(複数コンセント)
		CANCEL_STATION_CONNECT_SETTING,	//接続人数設定を辞めた
		DECIDE_EXIT_ROOM,				//部屋から退出
		DECIDE_EXIT_ROOM_MESSAGE,		//部屋から退出 メッセージの「戻る」
		DECIDE_RETURN_TEAM_SELECT_MESSAGE,	//選択中のチームに戻る
		DECIDE_FORCIBLY_AS_SET_SIDEWAYS,	//強制的にセット横置き遷移する
		DECIDE_UTILITY_RULE,            //ユーティリティルール
	}
	#endregion //インタラクションメッセージ

	#region メンバ変数
	/// <summary>
	/// Only one receiver is held; registering another replaces the previous one.
	/// </summary>
	private IInteractionMsgReceiver _interactionMsgReceiver = null;

	/// <summary>
	/// Serialized so the three Text label references can be assigned in the Inspector; the lookup
	/// fields inside stay private and are filled at runtime by init.
	/// </summary>
	[SerializeField]
	private RuleInfo _ruleInfo = new RuleInfo();
	#endregion //メンバ変数

	#region プロパティ

	#endregion //プロパティ

	#region 公開メソッド
	public override void initRuleInfo()
	{
		// RuleInfo is a struct, but calling init through the field changes the stored value in
		// place, so the lookups persist for later setBattleSetting calls.
		_ruleInfo.init();
	}

	/// <summary>
	/// ルール情報を設定する
	/// </summary>
	/// <param name="ruleParam"></param>
	/// <param name="gpMapId"></param>
	public void setBattleSetting(GPRuleParam ruleParam, MapDataManager.GPMapID gpMapId)
	{
		// Rule and member text stay unchanged if initRuleInfo has not run yet, because the lookups
		// inside are still null.
		_ruleInfo.setRuleSettingText(ruleParam, gpMapId);
	}

	/// <summary>
	/// インタラクションメッセージのレシーバー登録
	/// </summary>
	/// <param name="interactionMsgReceiver"></param>
	public void registerInteractionMsgReceiver( IInteractionMsgReceiver interactionMsgReceiver )
	{
		// A null argument is ignored rather than clearing the receiver;
		// unregisterInteractionReceiver is the way to clear it.
		if (interactionMsgReceiver == null) { return; }
		_interactionMsgReceiver = interactionMsgReceiver;
	}
	/// <summary>
	/// インタラクションメッセージのレシーバー登録解除
	/// </summary>
	public void unregisterInteractionReceiver()
	{
		_interactionMsgReceiver = null;
	}
	/// <summary>
	/// インタラクションメッセージを送信する
	/// </summary>
	/// <param name="msg">MSG.</param>
	/// <param name="param">Parameter.</param>
	public void sendInteractionMsg(INTERACTION_MSG msg, IInteractionMsgParam param = null)
	{
		// Without a receiver the message is silently dropped, so a button pressed before
		// registration or after unregistration has no effect.
		if (_interactionMsgReceiver == null) { return; }
		_interactionMsgReceiver.onInteractionMsg(msg, param);
	}

	public override void onUtility01()	
	{ 
		this.sendInteractionMsg(INTERACTION_MSG.UTILITY_01);
	}
	public override void onBackToMainMenu()
	{
		this.sendInteractionMsg(INTERACTION_MSG.BACK_TO_MAIN_MENU);
	}
	public override void onSelectCreateRoom()
	{
		this.sendInteractionMsg(INTERACTION_MSG.SELECT_CREATE_ROOM);
	}
	public override void onSelectSearchRoom()
	{
		this.sendInteractionMsg(INTERACTION_MSG.SELECT_SEARCH_ROOM);
	}
	public override void onSubmitRuleSetting()
	{
		this.sendInteractionMsg(INTERACTION_MSG.DECIDE_RULE_SETTING);
	}
	public override void onCancelRuleSetting()
	{
		this.sendInteractionMsg(INTERACTION_MSG.CANCEL_RULE_SETTING);
	}
	public override void onSubmitStageSelect()
	{
		this.sendInteractionMsg(INTERACTION_MSG.DECIDE_STAGE_SELECT);
	}
	public override void onCancelStageSelect()
	{
		this.sendInteractionMsg(INTERACTION_MSG.CANCEL_STAGE_SELECT);
	}
	public override void onDecideRoomNotFound()
	{
		this.sendInteractionMsg(INTERACTION_MSG.DECIDE_ROOM_NOT_FOUND);
	}
	public override void onDecideInputRoomNumber()
	{
		this.sendInteractionMsg(INTERACTION_MSG.DECIDE_INPUT_ROOM_NUMBER);
	}
	public override void onCancelInputRoomNumber()
	{
		this.sendInteractionMsg(INTERACTION_MSG.CANCEL_INPUT_ROOM_NUMBER);
	}
	public override void onDecideStationConnectSettingOneController()
	{
		this.sendInteractionMsg(INTERACTION_MSG.DECIDE_STATION_CONNECT_SETTING_ONE_CONTROLLER);
	}
	public override void onDecideStationConnectSettingMultiController()
	{
		this.sendInteractionMsg(INTERACTION_MSG.DECIDE_STATION_CONNECT_SETTING_MULTI_CONTROLLER);
	}
	public override void onCancelStationConnectSetting()
	{
		this.sendInteractionMsg(INTERACTION_MSG.CANCEL_STATION_CONNECT_SETTING);
	}
	public override void onDecideRoomSearchResults(int roomIndex)
	{
		// The index is passed through unchanged; checking it against the search results is left to
		// the receiver.
		SelectedRoomInfoParam param = new SelectedRoomInfoParam(roomIndex);
		this.sendInteractionMsg(INTERACTION_MSG.DECIDE_ROOM_SEARCH_RESULTS, param);
	}
	public override void onCancelRoomSearchResults()
	{
		this.sendInteractionMsg(INTERACTION_MSG.CANCEL_ROOM_SEARCH_RESULTS);
	}
	public override void onDecideExitRoom()
	{
		this.sendInteractionMsg(INTERACTION_MSG.DECIDE_EXIT_ROOM);
	}
	public override void onDecideExitRoomMessage()
	{
		this.sendInteractionMsg(INTERACTION_MSG.DECIDE_EXIT_ROOM_MESSAGE);
	}
	public override void onDecideReturnTeamSelectMessage()
	{
		this.sendInteractionMsg(INTERACTION_MSG.DECIDE_RETURN_TEAM_SELECT_MESSAGE);
	}
	public override void onDecideForciblyAsSetSideways()
	{
		this.sendInteractionMsg(INTERACTION_MSG.DECIDE_FORCIBLY_AS_SET_SIDEWAYS);
	}

	public override void onDeicdeUtilityRule()
	{
		this.sendInteractionMsg(INTERACTION_MSG.DECIDE_UTILITY_RULE);
	}
	#endregion//公開メソッド

	#region 部屋一覧から選ぶ画面-選択された部屋情報のパラメータ
	/// <summary>
	/// 部屋一覧から選ぶ画面-選択された部屋情報のパラメータ
	/// </summary>
	public class SelectedRoomInfoParam : IInteractionMsgParam
	{
		private int _selectedRoomIdx = 0;

		public SelectedRoomInfoParam( int selectedRoomIdx )
		{
			_selectedRoomIdx = selectedRoomIdx;
		}

		public int selectedRoomIdx
		{
			get { return _selectedRoomIdx; }
		}
	}
	#endregion //部屋一覧から選ぶ画面-選択された部屋情報のパラメータ

	#region ルール情報の画面に設定する用
	[Serializable]
	private struct RuleInfo
	{
		public Text rule;
		public Text member;
		public Text stage;

		/// <summary>
		/// Private and not marked SerializeField, so Unity does not serialize these; they hold the
		/// lookups set by init and stay null before it.
		/// </summary>
		private RuleDef.AbstractRuleInfo ruleInfo;
		private RuleDef.AbstractRuleInfo memberInfo;

		public RuleInfo(Text rule, Text member, Text stage, RuleDef.AbstractRuleInfo ruleInfo, RuleDef.AbstractRuleInfo memberInfo)
		{
			this.rule = rule;
			this.member = member;
			this.stage = stage;
			this.ruleInfo = ruleInfo;
			this.memberInfo = memberInfo;
		}

		public void init()
		{
			ruleInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.GP_RULE);
			memberInfo = RuleDef.getRuleInfo(RuleDef.RULE_TYPE.GP_TEAM_MEMBER_COUNT);
		}

		public void setRuleSettingText(GPRuleParam ruleParam, MapDataManager.GPMapID gpMapId)
		{
			// The stage label is written only when the map lookup returns data and the label is
			// assigned; otherwise it keeps its previous text.
			GPMapInfoDataTable.GPMapInfoData mapData = MapDataManager.getInstance().getGpMapInfo(gpMapId);
			if (mapData != null && stage != null)
			{
				stage.text = LocaleManager.getInstance().tbl.getLocaleDataVal(mapData.mapNameLocaleKey);
			}
			// ruleType is converted through the GP_RULE lookup and teamMemberCount through the
			// team-member-count lookup, each by its own info object.
			this.setTextFromRule<GPMapInfoTypedef.RULE_TYPE>(rule, ruleInfo, ruleParam.ruleType);
			this.setTextFromRule<int>(member, memberInfo, ruleParam.teamMemberCount);
		}

		private void setTextFromRule<T>(Text text, RuleDef.AbstractRuleInfo ruleInfo, T data)
		{
			// For value types such as the enum and int used here, boxing never yields null, so the
			// data check only has an effect for reference types.
			if (text == null || ruleInfo == null || (object)data == null) { return; }	//一旦nullはスルー
			text.text = ruleInfo.getDisplayStringByData<T>(data);
		}
	}
	#endregion //ルール情報の画面に設定する用
}
