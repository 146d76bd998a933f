/*
 * Runs a nested state machine as one state of an outer machine: init loads the states a subclass
 * returns from getStates, and each outer execute advances the inner machine once. When the inner
 * machine is in its end state, the outer machine moves to the next state name, and the inner one
 * is reset to init and run once. Infos and Controllers are plain field bundles.
 */
using UnityEngine;


/***********************************************************/
/// <summary>
/// 【抽象基底】バトル開始前処理ステート
/// </summary>
/***********************************************************/
public abstract class AbstractCreateBattleState : IFsmState
{
	public struct PlayerInstances
	{
		public Player.CharacterModel charaModel;
		public Player.CommonEffects playerEffects;
	}
	public struct Infos
	{
		public GameObject			charaRoot;
		public Camera[]				cameras;
		public RuntimeMapData		mapData;
		public Player.CreateInfo[]	playerCreateInfos;
		public PlayerInstances[]	playerInstances;
		public RevengeCart.Info[]	revengeCartInfos;
		public EscortTarget.CreateInfo[] escortTargetInfos;
		public ItemController.ItemInfoTable itemInfos;
	}
	public struct Controllers
	{
		public Map					map;
		public BlockController		block;
		public PlayerController		player;
		public RevengeCartController revengeCart;
		public EscortTargetController escortTarget;
		public EnemyController		enemy;
		public BombController		bomb;
		public FireController		fire;
		public ItemController		item;
	}

	protected const string INIT_STATE_NAME = "init";
	protected const string END_STATE_NAME  = "end";

	/// <summary>
	/// Real-time deadline for the current step, readable by subclasses through timeLimit.
	/// </summary>
	float _timeLimit = 0.0f;

	public string name        { get { return _stateName; } }
	protected float timeLimit { get { return _timeLimit; } }

	// private ---------------------------------------------------
	FsmSystem _fsm = new FsmSystem();
	string _stateName     = string.Empty;
	string _nextStateName = string.Empty;


	/*=========================================================*/
	// public:
	/*=========================================================*/
	protected abstract IFsmState[] getStates();


	protected AbstractCreateBattleState() : base() {}


	public void init( string stateName, string nextStateName )
	{
		_stateName     = stateName;
		_nextStateName = nextStateName;
		_fsm.init( this.getStates() );
	}


	/// <summary>
	/// Can change the target after init; the name is read only once the inner machine ends.
	/// </summary>
	public void setNextStateName( string nextStateName )
	{
		_nextStateName = nextStateName;
	}


	public void entry( FsmSystem fsm )
	{
		_fsm.next();			// 初期状態から開始
	}


	public FsmSystem.ACTION execute( FsmSystem fsm )
	{
		// The deadline is 0.008333334 seconds, one 120th of a second, after the current real time,
		// and it is renewed on every call.
		_timeLimit = Time.realtimeSinceStartup + 0.008333334f;

		_fsm.execute();

		// 終了状態になってない場合
		if ( _fsm.isState( END_STATE_NAME ) == false )
		{
			return	FsmSystem.ACTION.END;		// 戻り値無効
		}

		fsm .setState( _nextStateName );	// 次へ

		// 初期化
		_fsm.setState( INIT_STATE_NAME );
		_fsm.execute();

		return	FsmSystem.ACTION.END;		// 戻り値無効
	}


	public void exit( FsmSystem fsm )
	{
	}
}
