using System.Collections.Generic;

/// <summary>
/// The state machine that the scenes, units and UIs run. The states are kept in the order they
/// were given (init or add); next() moves to the following one. A change asked for by setState
/// or next() is taken at the next execute(): the left state's exit runs, then the new state's
/// entry, then its execute.
/// </summary>
public class FsmSystem
{
	//--------------------------------------------------
	// 定数
	//--------------------------------------------------
	/// <summary>
	/// What a state's execute returns. END ends this execute() call: the machine waits for the
	/// next one. CONTINUE goes on in the same call, so a state just set runs at once.
	/// </summary>
	public enum ACTION
	{
		CONTINUE,
		END,
	}

	private const int NONE = -1;

	//--------------------------------------------------
	// 変数
	//--------------------------------------------------
	private List<IFsmState> _states = new List<IFsmState>();

	// 現在のステート
	private int _curIndex = NONE;
	// 現在のステートの entry を呼んだか
	private bool _isEntered = false;
	// 次のステート (NONE なら変更なし)
	private int _nextIndex = NONE;

	//--------------------------------------------------
	// プロパティ
	//--------------------------------------------------
	/// <summary>The index of the current state, or -1 when the machine has no state.</summary>
	public int curStateIndex { get { return _curIndex; } }

	//--------------------------------------------------
	// メソッド
	//--------------------------------------------------
	/// <summary>
	/// Clears the machine and makes room for capacity states, which add then registers.
	/// </summary>
	public void init( int capacity )
	{
		clearAll();
		_states.Capacity = capacity;
	}

	/// <summary>
	/// Registers the states in this order. The first one is current; its entry runs at the
	/// first execute, unless setState picks another state before that.
	/// </summary>
	public void init( params IFsmState[] states )
	{
		clearAll();
		for( int i = 0; i < states.Length; ++i )
		{
			add( states[i] );
		}
	}

	/// <summary>
	/// Registers a state after the others and returns its index. The first state added becomes
	/// current.
	/// </summary>
	public int add( IFsmState state )
	{
		_states.Add( state );
		int index = _states.Count - 1;
		if( _curIndex == NONE )
		{
			_curIndex = index;
			_isEntered = false;
		}
		return index;
	}

	/// <summary>
	/// Removes every state. No exit is called; the machine has no current state afterwards.
	/// </summary>
	public void clearAll()
	{
		_states.Clear();
		_curIndex = NONE;
		_nextIndex = NONE;
		_isEntered = false;
	}

	/// <summary>
	/// Asks for the state of this name. The change is taken at the next execute; asking for the
	/// current state leaves and re-enters it. An unknown name is ignored.
	/// </summary>
	public void setState( string stateName )
	{
		setState( indexOf( stateName ) );
	}

	/// <summary>
	/// Asks for the state at this index. The change is taken at the next execute; asking for the
	/// current state leaves and re-enters it. An index out of range is ignored.
	/// </summary>
	public void setState( int index )
	{
		if( index < 0 || index >= _states.Count )
		{
			return;
		}
		_nextIndex = index;
	}

	/// <summary>
	/// Asks for the state registered right after the current one, so calling it twice before the
	/// change is taken still moves one step. Past the last state nothing changes.
	/// </summary>
	public void next()
	{
		if( _curIndex == NONE )
		{
			return;
		}
		setState( _curIndex + 1 );
	}

	/// <summary>Whether the current state has this name. A state only asked for is not current yet.</summary>
	public bool isState( string stateName )
	{
		if( _curIndex == NONE )
		{
			return false;
		}
		return _states[_curIndex].name == stateName;
	}

	/// <summary>Whether the current state is the one at this index.</summary>
	public bool isState( int index )
	{
		return _curIndex != NONE && _curIndex == index;
	}

	/// <summary>
	/// Runs the machine for this frame. A pending change is taken first (exit of the left state,
	/// entry of the new one). When an entry asks for another state, the entered state's execute is
	/// skipped and that change is taken at the next execute(), so what the entry asked of others
	/// has a frame to happen. Then the current state's execute runs; when it
	/// returns CONTINUE after asking for a change, the change is taken and the new state runs in
	/// this same call. END, or CONTINUE with no change asked, ends the call.
	/// </summary>
	public void execute()
	{
		while( _curIndex != NONE )
		{
			// ステート変更
			if( _nextIndex != NONE )
			{
				int nextIndex = _nextIndex;
				_nextIndex = NONE;
				if( _isEntered )
				{
					_isEntered = false;
					_states[_curIndex].exit( this );
					// The exit may ask for yet another state; the last request wins.
					if( _nextIndex != NONE )
					{
						nextIndex = _nextIndex;
						_nextIndex = NONE;
					}
				}
				// An exit that cleared the machine ends the call.
				if( _curIndex == NONE || nextIndex >= _states.Count )
				{
					return;
				}
				_curIndex = nextIndex;
			}

			IFsmState state = _states[_curIndex];

			// 開始
			if( !_isEntered )
			{
				_isEntered = true;
				state.entry( this );
				if( _nextIndex != NONE || _curIndex == NONE )
				{
					return;
				}
			}

			// 更新
			ACTION action = state.execute( this );
			if( action == ACTION.END || _nextIndex == NONE )
			{
				return;
			}
		}
	}

	//--------------------------------------------------
	// メソッド(private)
	//--------------------------------------------------
	private int indexOf( string stateName )
	{
		for( int i = 0; i < _states.Count; ++i )
		{
			if( _states[i].name == stateName )
			{
				return i;
			}
		}
		return NONE;
	}
}
