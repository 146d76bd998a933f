/*
 * Gathers the nested types of Player: creation and initialization data, enums for movement and
 * direction commands, voices, skills and effects, sound keys and per-state ids. InitParams
 * supplies the controllers, map, item list and listener arrays a player works with. The listener
 * interfaces receive parameter changes and actions keyed by player index. ISkill and the private
 * ISkillState describe a skill's lifecycle and its state-machine steps. IStatus, ICoolTime and
 * IStatusEffect answer queries about a player's current parameters, cool time and status effects.
 */
using UnityEngine;

public partial class Player : IEnemyTarget, ITrackTarget, Fire.IInvoker, Bomb.IBombOperator, FallState.IFallable, AbstractBattleUIBase.IUILink
{
	/// <summary>
	/// Set at creation: the skill types for the normal and special skill, the key for the special
	/// skill's assets, and the voice.
	/// </summary>
	public struct CreateInfo
	{
		public SKILL_TYPE	normalSkillType;
		public SKILL_TYPE	specialSkillType;
		public string		specialSkillAssetsKey;
		public Voice		voice;
	}

	/// <summary>
	/// NONE is zero, so a field of this type that was never assigned means no command; the same
	/// holds for DIR_CMD.
	/// </summary>
	public enum MOV_CMD
	{
		NONE = 0,
		DIFF,	//直前のコマンドからの差分（通常モード）
		POS,	//指定場所への移動（デバッグ用）
	}

	public enum DIR_CMD
	{
		NONE = 0,
		SET,
	}

	/// <summary>
	/// Every value is written out, 0 to 16 without gaps, so reordering the lines keeps each
	/// member's number.
	/// </summary>
	public enum VOICE_TYPE
	{
		BATTLE_START			= 0,	// バトル開始時のしゃべり
		STUN					= 1,	// 痺れ中
		KNOCK_BACK				= 2,	// ボムパンチでふっとばされた時
		BOMB_THROW				= 3,	// ボムを蹴りだす時
		IDLE					= 4,	// 一定時間棒立ちしてる時
		DEAD					= 5,	// 死に時
		EXPLOSIVE_DEATH			= 6,	// 爆発で死んだ時
		RESURRECTION_FROM_REVENGE_CART		= 7,	// ミニへちま助
		SUDDEN_DEATH			= 8,	// サドン終了時の生き残り
		PRESSURE_DEATH			= 9,	// プレッシャー終了時の生き残り
		GET_SKULL_ITEM			= 10,	// ドクロ取得
		BATTLE_WIN				= 11,	// バトル勝利
		MATCH_WIN				= 12,	// マッチ勝利
		DRAW					= 13,	// ドロー
		GOAL					= 14,	// ゴール
		JUMP					= 15,	// ジャンプ
		GENERIC_ACTION			= 16,
	}

	/// <summary>
	/// Values run on from NONE: NORMAL_BOMB is 1, BOMB_INVALIDATE_SHOT 20 and MAX 21, so a member
	/// inserted in the middle shifts every later value.
	/// </summary>
	public enum SKILL_TYPE
	{
		// プレイヤースキル
		NONE						= 0,					// なし
		NORMAL_BOMB,										// ノーマルボム
		MAGNET_BOMB,										// 磁石ボム
		GOLEM_BOMB,											// カタブリゴーレムボム
		PHANTOM_BOMB,										// ファントムボム
		SEXY_BOMB,											// セクシーボム
		PLASMA_BOMB,										// プラズマボム
		ATTRACT,											// アトラクト
		SPEED_UP,											// スピードアップ
		KILLER,												// キラー
		TRACE,												// トレス
		SHIELD,												// シールド
		TEMPTEATION_FIELD,									// テンテーション・フィールド
		WARP,												// ワープ
		SWAP_WARP,											// スワップ・ワープ
		CONTINUOUS_BOMB,									// 連続ボムBEEカートで使用
		BOMB_SLIDE_MINE,									// ボムスライド地雷。ボスが使用。
		GRANT_FIRE_TOLERANCE,								// 炎対抗薬
		SOURCE_OF_SICK,										// ぞんび発生器
		BOMB_EXPLOSION_SHOT,								// ボム上げ炸裂弾
		BOMB_INVALIDATE_SHOT,								// ボム帰炸裂弾

		MAX
	}

	/// <summary>
	/// KEY_ITEM and CRYSTAL_ITEM share 2, so both names pick one effect; SKULL continues at 3 and
	/// MAX ends at 18, one less than the number of names before it.
	/// </summary>
	public enum EFF
	{
		UP_ITEM,
		DOWN_ITEM,
		KEY_ITEM		= 2,		// クリスタル取得！
		CRYSTAL_ITEM	= 2,
		SKULL,
		INVINCIBLE,
		HIT,
		RE_SPAWN,
		LEAP_SMOKE,
		LANDING,
		STUN,
		VANISH,
		KILLER,
		KILLING,
		END_COOL_TIME,
		TEMPTATION_DEBUFF,	// テンテーふのためのデバフ
		FIRE_TOLERANCE_BUFF,	// フレイムレジストをつけてる時に出す
		FIRE_TOLERANCE_END,
		SICK,					// 病気効果のエフェクト

		MAX
	}

	private partial struct EffectParam
	{
		public bool isParentRoot;
		public bool isAutoSwitchActive;
	}

	/// <summary>
	/// Everything passed to a player at initialization; the listener fields are arrays, so several
	/// listeners of each kind can be attached.
	/// </summary>
	public struct InitParams
	{
		public int							playerIndex;
		public Settings						settings;
		public	PlayerItemBase				playerItem;
		public	PlayerController			playerCtrl;
		public	EnemyController				enemyCtrl;
		public	BombController				bombCtrl;
		public	InstantController			instantCtrl;
		public  PlayerItemDropController	playerItemDropCtrl;
		public	ItemController				itemCtrl;
		public  FireController      		fireCtrl;
		public	Map							map;
		public  IChangeParamsListener[]		paramsListeners;
		public	IActionListener[]			actionListeners;
	}

	public struct Settings
	{
		public int moveDiffDelay;
		public int putBombDelay;
		public bool repelNoWorkItems;
	}

	/// <summary>
	/// One int per player state. With no initializers every field starts at zero, so the fields
	/// only tell states apart once distinct values are assigned.
	/// </summary>
	private struct State
	{
		public int INIT;
		public int PLAY;
		public int PUNCH;
		public int POST_PUNCH;
		public int PRE_LIFT;
		public int LIFT;
		public int THROW;
		public int POST_THROW;
		public int SLIP;
		public int POST_SLIP;
		public int NORMAL_SKILL;
		public int SPECIAL_SKILL;
		public int BREAK;
		public int STUN;
		public int KNOCK_BACK;
		public int ENTRUST;
		public int FALL;
		public int POST_FALL;
		public int PRE_DYING;
		public int LAND_DYING;
		public int LEAP_DYING;
		public int PRESS_DYING;
		public int FALL_DYING;
		public int DEAD;
	}

	public struct SE
	{
		public const string	WALK						= "SE_btl_cmn_00";
		public const string PUT_BOMB					= "SE_btl_cmn_04";
		public const string DAMAGE						= "SE_btl_cmn_05";
		public const string DEAD						= "SE_btl_cmn_06";
		public const string PUNCH_MISS					= "SE_btl_cmn_07";
		public const string PUNCH						= "SE_btl_cmn_08";
		public const string LIFT						= "SE_btl_cmn_09";
		public const string THROW						= "SE_btl_cmn_10";
		public const string KICK						= "SE_btl_cmn_11";
		public const string FALL						= "SE_btl_cmn_13";
		public const string LANDING						= "SE_btl_cmn_14";
		public const string STUN						= "SE_btl_cmn_16";
		public const string GET_ITEM_POSITIVE			= "SE_btl_cmn_17";
		public const string GET_ITEM_NEGATIVE			= "SE_btl_cmn_18";
		public const string FALL_INTO_HELL				= "SE_btl_cmn_29";
		public const string GET_ITEM_KEY				= "SE_sty_key_00";
		public const string GET_ITEM_CRYSTAL			= "SE_btl_cmn_51";
		public const string PRESS_DIE					= "SE_btl_cmn_21";
		public const string SLIP						= "SE_btl_slp_00";
		public const string RESURRECTION				= "SE_btl_cmn_33";
		public const string FAILED_INVOKE_SPECIAL_SKILL	= "SE_btl_cmn_57";
		public const string END_COOL_DOWN				= "SE_btl_cmn_58";
		public const string KNOCK_BACK_HIT_WALL			= "SE_btl_cmn_50";
	}
		
	/// <summary>
	/// Every callback takes the player index first, so one listener can follow all players; cool
	/// time is reported as a start, a change with remaining and total time, and an end.
	/// </summary>
	public interface IChangeParamsListener
	{
		void onChangePlayerSpeedLv(int playerIndex, int speedLv);
		void onChangePlayerFirepower(int playerIndex, int firepower);
		void onChangePlayerBombMax(int playerIndex, int bombMax);
		void onChangePlayerKickable(int playerIndex, bool kickable);
		void onChangePlayerPunchable(int playerIndex, bool punchable);
		void onChangePlayerLiftable(int playerIndex, bool liftable);
		void onChangePlayerFullFire(int playerIndex, bool fullFire);
		void onChangePlayerBombType(int playerIndex, Bomb.TYPE bombType);
		void onStartPlayerSkillCoolTime(int playerIndex);
		void onChangePlayerSkillCoolTime(int playerIndex, float remainingTime, float coolTime);
		void onEndPlayerSkillCoolTime(int playerIndex);
		void onStartPlayerStatusEffect(int playerIndex, StatusEffect.TYPE type, StatusEffectOption option);
		void onEndPlayerStatusEffect(int playerIndex, StatusEffect.TYPE type, StatusEffectOption option);
	}

	/// <summary>
	/// Actions are keyed by player index too; the pre-dying and dead callbacks take the same cause,
	/// killer index and dead point.
	/// </summary>
	public interface IActionListener
	{
		//=============================================
		// コールを受けとるリスナー
		//=============================================
		void onStartPlayer(int playerIndex);
		void onGetItem(int playerIndex, ItemTypedef.TYPE itemType, bool isPosi);
		void onDropItem(int playerIndex, ItemTypedef.TYPE itemType);
		void onPutBomb(int playerIndex);
		void onPutSpecialBomb(int playerIndex);
		void onFailedToInvokeSpecialSkill(int playerIndex);	// スキルの発動が失敗したとき
		void onKickBomb(int playerIndex);
		void onPunchBomb(int playerIndex);
		void onLiftBomb(int playerIndex);
		void onThrowBomb(int playerIndex);
		void onHitFire(int playerIndex, int fireInvokerIndex);
		void onPreDyingPlayer(int playerIndex, COD cause, int killerIndex, IntVector3 deadPointIndex);
		void onDeadPlayer(int playerIndex, COD cause, int killerIndex, IntVector3 deadPointIndex);
	}

	#region スキルの情報
	/// <summary>
	/// IStatus hands skills out as this type, so holders of a status see these getters but not
	/// ISkill's control methods.
	/// </summary>
	public interface ISKillInfo
	{
		SKILL_TYPE skillType{ get; }
		bool chargeable{ get; }
		float chargeRate{ get; }
		Bomb.TYPE bombType{ get; }
		AbstractPlayerSkillAssets skillAssets { get; }
	}
	#endregion

	#region スキルの公開インターフェース
	/// <summary>
	/// Adds controls to ISKillInfo: lifecycle calls, per-frame update and postUpdate, pause and
	/// resume, and entrust hooks. It also adds begin and end, which both take isDelay; only begin
	/// returns a result.
	/// </summary>
	public interface ISkill : ISKillInfo
	{
		void destroy();
		void reset();
		void cancel();
		void update();
		void postUpdate();

		bool begin(Player player, bool isDelay);
		void end(Player player, bool isDelay);
		void onPause();
		void onResume();
		void onStartEntrust(bool requestSkillReset);
		void onEndEntrust();

		bool setBombType(Bomb.TYPE bombType);
		SpeedParam getSpeedParam();
	}
	#endregion
	#region スキルの状態インターフェース
	/// <summary>
	/// Private to Player: a skill state driven by an FsmSystem through entry, then execute, whose
	/// FsmSystem.ACTION result goes back to the machine, then exit.
	/// </summary>
	private interface ISkillState
	{
		void entry(FsmSystem fsm);
		FsmSystem.ACTION execute(FsmSystem fsm);
		void exit(FsmSystem fsm);

		bool entrustEnable{ get; }
		bool isInfluenceTheFloor{ get; }
	}
	#endregion
	#region プレイヤーのステータスインターフェース
	/// <summary>
	/// Read-only view of a player's parameters; isAllowEntryFire decides from myDir and entryDir
	/// whether fire may come in.
	/// </summary>
	public interface IStatus
	{
		int firepower		{ get; }
		int bombCount		{ get; }
		int specialBombCount{ get; }
		int bombMax			{ get; }
		int speedLv			{ get; }
		float speed			{ get; }
		bool kickable		{ get; }
		bool punchable		{ get; }
		bool liftable		{ get; }

		Bomb.TYPE normalSkillBombType{ get; }

		Player.ParamInit	initialParam{ get; }
		Player.ParamLimit	limitParam	{ get; }

		ISKillInfo	normalSkillInfo	{ get; }
		ISKillInfo	specialSkillInfo{ get; }
		bool		haveSpecialSkill{ get; }
		ICoolTime	specialSkillCoolTime{ get; }
		IStatusEffect statusEffect{ get; }

		bool isAllowEntryFire(MapDef.DIR myDir, MapDef.DIR entryDir);
	}
	#endregion
	#region プレイヤーのクールタイムインターフェース
	/// <summary>
	/// The same remaining and total times that onChangePlayerSkillCoolTime reports.
	/// </summary>
	public interface ICoolTime
	{
		float remainingTime{ get; }
		float coolTime{ get; }
	}
	#endregion

	#region スキル発動開始指示の計算結果リスナー
	/// <summary>
	/// Receives the computed bool result of a status-effect start request, with the target player,
	/// type and option it concerns.
	/// </summary>
	public interface IRequestStatusEffectListener
	{
		void onRequestStartStatusEffectCalc(bool result, Player targetPlayer, StatusEffect.TYPE type, StatusEffectOption option);
	}
	#endregion
	#region プレイヤーのステータス異常情報操作インターフェース
	/// <summary>
	/// Extends IActionListener, so a status effect is also given the player's action callbacks,
	/// besides answering skill usability and the explosion time of normal bombs.
	/// </summary>
	public interface IStatusEffect : IActionListener
	{
		StatusEffectOption option{get;}
		bool isUsableNormalSkill();
		bool isUsableSpecialSkill();
		float getNormalBombExplosionTime();
	}
	#endregion
}
