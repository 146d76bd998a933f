using System.Diagnostics;
using UnityEngine;

/// <summary>
/// NPCの欲求クラス.
/// </summary>
[DebuggerDisplay( "{_stateName} : {_val}" )]
public class NPCDesire
{
	/// <summary>
	/// 欲求周期係数.
	/// </summary>
	private float _timeCoefficient = 0.0f;

	/// <summary>
	/// 欲求値.
	/// </summary>
	private float _val = 0.0f;

	/// <summary>
	/// デフォルト値.
	/// </summary>
	private float _defaultVal = 0.0f;

	/// <summary>
	/// マップの対象の値と係数で決まる値.
	/// </summary>
	private NPCDef.MapCoefficient _mapCoefficient = new NPCDef.MapCoefficient();

	/// <summary>
	/// プレイヤーのある状態と係数で決まる値.
	/// </summary>
	private NPCDef.PlayerStatusCoefficient _playerStatusCoefficient = new NPCDef.PlayerStatusCoefficient();

	/// <summary>
	/// Npcの状態と係数で決まる値.
	/// </summary>
	private NPCDef.NpcStatusCoefficient _npcStatusCoefficient = new NPCDef.NpcStatusCoefficient();

	/// <summary>
	/// NpcのRevengeCartの状態と係数で決まる値.
	/// </summary>
	private NPCDef.RevengeCartStatusCoefficient _revengeCartCoefficient = new NPCDef.RevengeCartStatusCoefficient();

	/// <summary>
	/// 優先度.
	/// </summary>
	private int _priority = 0;

	/// <summary>
	/// 状態名.
	/// </summary>
	private string _stateName = string.Empty;

	/// <summary>
	/// 受け取ってよいメッセージを定義.
	/// </summary>
	private RecieveMessageParam[] _rcvMsgParams;

	/// <summary>
	/// コンセントレーション重み.
	/// </summary>
	private float _centerWeight = 0.0f;

	/// <summary>
	/// コンセントレーション重み.
	/// </summary>
	private float _aroundWeight = 0.0f;

	/// <summary>
	/// 更新するまでの間隔.
	/// </summary>
	private int _updateInterval = 0;

	/// <summary>
	/// 更新までのカウント.
	/// </summary>
	private int _updateCount = 0;

	/// <summary>
	/// 状態を更新全開にする時の更新カウント.
	/// </summary>
	private int _startUpdateCount = 0;

	/// <summary>
	/// コンセントレーションが影響する割合.
	/// </summary>
	private float _concentrationRate = 0.0f;

	#region method
	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public NPCDesire( NPCDef.MapCoefficient mapCoefficient, NPCDef.PlayerStatusCoefficient playerStatusCoefficient, NPCDef.NpcStatusCoefficient npcStatusCoefficient, NPCDef.RevengeCartStatusCoefficient revengeCartCoefficient, float timeCoefficient, int priority, string stateName, RecieveMessageParam[] recieveMessageParams, float centerWeight, int updateInterval, float concentrationRate, int startUpdateCount, float defaultVal = 0.0f )
	{
		_mapCoefficient			= mapCoefficient;
		_playerStatusCoefficient	= playerStatusCoefficient;
		_npcStatusCoefficient		= npcStatusCoefficient;
		_revengeCartCoefficient		= revengeCartCoefficient;
		_timeCoefficient		= timeCoefficient;
		_priority			= priority;
		_stateName			= stateName;
		_rcvMsgParams			= recieveMessageParams;
		// The centre weight is clamped to 0..1 and the rest is split evenly over four neighbours.
		// Example: 0.6 gives 0.1 each.
		_centerWeight			= Mathf.Clamp( centerWeight, 0.0f, 1.0f );
		_aroundWeight			= ( 1.0f - _centerWeight ) / 4.0f;
		_updateInterval			= updateInterval;
		_concentrationRate		= concentrationRate;
		// Seeding the counter lets desires start out of phase with one another.
		_updateCount			= startUpdateCount;
		_startUpdateCount		= startUpdateCount;
		_val				= defaultVal;
		_defaultVal			= defaultVal;
	}
	#endregion

	#region property
	/// <summary>
	/// 値を返す．
	/// </summary>
	public float val{
		get{ return _val; }
	}

	/// <summary>
	/// 優先度.
	/// </summary>
	public int priority{
		get{ return _priority; }
	}

	/// <summary>
	/// 状態名.
	/// </summary>
	public string stateName{
		get{ return _stateName; }
	}

	/// <summary>
	/// コンセントレーション重み.
	/// </summary>
	public float centerWeight{
		get{ return _centerWeight; }
	}

	/// <summary>
	/// コンセントレーション重み.
	/// </summary>
	public float aroundWeight{
		get{ return _aroundWeight; }
	}

	/// <summary>
	/// このタイミングで更新してもよいかを返す.
	/// </summary>
	public bool updatable
	{
		get{ return _updateCount == 0; }
	}
	#endregion

	#region method
	/// <summary>
	/// 欲求が満たされているかを評価.
	/// </summary>
	public bool isSatisfied()
	{
		// 0.5 is the single threshold; isSatisfied and isWantToSatisfied are always exact
		// opposites.
		return _val < 0.5f;
	}

	/// <summary>
	/// 欲求を満たそうとしているかどうかを評価.
	/// </summary>
	public bool isWantToSatisfied()
	{
		return _val >= 0.5f;
	}

	/// <summary>
	/// 欲求の状態をリセット.
	/// </summary>
	public void reset()
	{
		_val = _defaultVal;
		_updateCount = _startUpdateCount;
	}

	/// <summary>
	/// 欲求の値だけをリセット.
	/// </summary>
	public void resetVal()
	{
		// Clears to 0, not to the default value, and leaves the update counter alone.
		_val = 0.0f;
	}

	/// <summary>
	/// 欲求にメッセージを送る.
	/// </summary>
	public void recieveMessage( NPC npc, NPCDef.MESSAGE_TYPE messageType )
	{
		if( _rcvMsgParams == null ) return;
		for( int i = 0; i < _rcvMsgParams.Length; i++ ){
			RecieveMessageParam rcvMsgParam = _rcvMsgParams[i];
			// Every matching parameter applies in turn, so several can stack within one message.
			if( ! rcvMsgParam.isEnable( npc, messageType ) ) continue;

			// 該当メッセージあり.
			_val = Mathf.Clamp( _val + rcvMsgParam.val, 0.0f, 1.0f );
		}
	}

	/// <summary>
	/// 評価値の更新前処理.
	/// </summary>
	public void preUpdate()
	{
		_updateCount ++;
		// Wraps to 0 once the interval is reached, which is the frame when updatable is true. An
		// interval of 1 or less makes every frame updatable.
		if( _updateCount < _updateInterval ) return;

		_updateCount = 0;
	}

	/// <summary>
	/// 評価値の更新.
	/// </summary>
	public void update( NPC npc, NPC.AbstractMapInfo mapInfo, InfluenceMap.Node node, Player player, RevengeCart revengeCart, float coefficient, float concentration, float dt )
	{
		// マップ状態.
		var mapVal = _mapCoefficient.calc( npc, mapInfo, node );

		// プレイヤー状態.
		var playerVal = _playerStatusCoefficient.calc( player );

		// Npc状態.
		var npcVal = _npcStatusCoefficient.calc( npc );

		// RevengeCart状態.
		var revengeCax = _revengeCartCoefficient.calc( revengeCart );

		// コンセントレーション.
		var consentration	= 1.0f - _concentrationRate + concentration * _concentrationRate;

		// 状況＆係数＆コンセントレーションによる値.
		var newVal = ( mapVal + playerVal + npcVal + revengeCax + _timeCoefficient ) * coefficient * dt * consentration;

		// Example: a rate of 0.25 with concentration 0 scales the change by 0.75. The sum is
		// multiplied by dt and then clamped to 0..1.
		_val = Mathf.Clamp( _val + newVal, 0.0f, 1.0f );
	}
	#endregion

	/// <summary>
	/// メッセージを受け取ったときに変動する値.
	/// </summary>
	public struct RecieveMessageParam
	{
		/// <summary>
		/// 変動する値.
		/// </summary>
		public float val;

		/// <summary>
		/// 条件判定クラス.
		/// </summary>
		private INPCCondition _condition;

		/// <summary>
		/// 有効なメッセージビットフラグ.
		/// </summary>
		private Bit32 _msgTypes;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public RecieveMessageParam( float val, Bit32 msgTypes, INPCCondition condition = null )
		{
			this.val = val;
			_condition = condition;
			_msgTypes = msgTypes;
		}

		/// <summary>
		/// 有効性を返す.
		/// </summary>
		public bool isEnable( NPC npc, NPCDef.MESSAGE_TYPE msgType )
		{
			if( _condition != null ){
				if( ! _condition.isEnable( npc ) ) return false;
			}
			return _msgTypes.isUp( (int)msgType );
		}
	}
}
