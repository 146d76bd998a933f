/*
 * Wraps an NPC process as a state machine state with a random start delay. entry draws a delay
 * between the configured minimum and maximum. execute counts that delay down by the frame delta
 * time and then runs the process on every call. exit force-exits the process and clears the timer.
 * execute returns END from both branches.
 */
using UnityEngine;

/// <summary>
/// NPCの状態クラス.
/// </summary>
public class NPCState : IFsmState
{
	/// <summary>
	/// 状態名.
	/// </summary>
	private string _name = string.Empty;

	/// <summary>
	/// NPC.
	/// </summary>
	private NPC _npc = null;

	/// <summary>
	/// 状態処理.
	/// </summary>
	private AbstractNPCProcess _process = null;

	/// <summary>
	/// この状態になり始めて値評価を始めるまでの待機時間.
	/// </summary>
	private float _startDelayMin = 0.0f;
	private float _startDelayMax = 0.0f;


	// 遅延用時間 この状態になった時点で_startDelayから引いていき0になったら処理開始.
	private float _tmpTimer = 0.0f;

	#region method
	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public NPCState( string name, NPC npc, AbstractNPCProcess process, float startDelayMin, float startDelayMax ){
		_name			= name;
		_npc			= npc;
		_process		= process;
		_startDelayMin	= startDelayMin;
		_startDelayMax	= startDelayMax;
	}
	#endregion

	#region property
	public string name{
		get{ return _name; }
	}
	#endregion

	#region override IFsmState
	/// <summary>
	/// 状態に入った時の処理.
	/// </summary>
	public void entry( FsmSystem fsm ){
		_tmpTimer	= SingletonBase<RandomManager>.getInstance().range( _startDelayMin, _startDelayMax );
	}

	/// <summary>
	/// 状態開始中間の処理.
	/// </summary>
	public FsmSystem.ACTION execute( FsmSystem fsm ){
		// A delay that is already zero or below on entry lets the process run in the same call.
		if( _tmpTimer > 0.0f ){
			_tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
			return FsmSystem.ACTION.END;
		}

		if( _process != null )	_process.exec( _npc );
		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// 状態を抜ける時の処理.
	/// </summary>
	public void exit( FsmSystem fsm ){
		if( _process != null )	_process.forceExit( _npc );
		_tmpTimer = 0.0f;
	}
	#endregion
}
