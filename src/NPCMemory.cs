/*
 * Keeps a ring buffer of the last ten commands an NPC issued, each paired with the desire it acted
 * on. Running counts make the idle, move, per-direction move and bomb-placing rates available
 * without rescanning the buffer. init must run once to allocate the buffers before addMemoryFrag,
 * getCmd or isEqualCmd are used. reset clears the buffer and counts and may be called again later.
 * addMemoryFrag overwrites the oldest slot, subtracting that slot's contribution before adding the
 * new command's, and recomputes every rate as a fraction of the buffer length.
 */
using System;
using UnityEngine;

/// <summary>
/// NPCの記憶管理クラス.
/// </summary>
public class NPCMemory
{
	/// <summary>
	/// 何周分記憶するか.
	/// </summary>
	private const int FRAGMENT_COUNT = 10;

	/// <summary>
	/// 欠片.
	/// </summary>
	private struct Fragment
	{
		/// <summary>
		/// どの欲求に基づいた行動か.
		/// </summary>
		public NPCDesire desire;

		/// <summary>
		/// コマンド.
		/// </summary>
		public Player.Cmd cmd;

		/// <summary>
		/// Two fragments are equal when they refer to the same desire instance and their commands
		/// compare equal under Player.Cmd's == operator.
		/// </summary>
		public static bool operator == ( Fragment lhs, Fragment rhs )
		{
			return lhs.desire == rhs.desire && lhs.cmd == rhs.cmd;
		}

		public static bool operator != ( Fragment lhs, Fragment rhs )
		{
			return ! ( lhs == rhs );
		}

		public override bool Equals( object obj )
		{
			return base.Equals( obj );
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	#region field
	/// <summary>
	/// 記録配列.
	/// </summary>
	private Fragment[] _fragments = null;

	/// <summary>
	/// 現在の記録index.
	/// </summary>
	private int _curFragmentIdx = 0;
	#endregion

	/// <summary>
	/// 待機割合.
	/// </summary>
	private float _idleRate = 0.0f;

	/// <summary>
	/// 移動割合.
	/// </summary>
	private float _moveRate = 0.0f;

	/// <summary>
	/// 方向毎の移動割合.
	/// </summary>
	private float[] _moveRateDetails = null;

	/// <summary>
	/// 爆弾設置割合.
	/// </summary>
	private float _putBombRate = 0.0f;

	// 計算用.
	/// <summary>
	/// 爆弾設置カウント.
	/// </summary>
	private int _tmpPutBombCnt = 0;

	/// <summary>
	/// 待機カウント.
	/// </summary>
	private int _tmpIdleCnt = 0;

	/// <summary>
	/// 移動カウント.
	/// </summary>
	private int[] _tmpMoveCnts = new int[4];

	#region method
	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public NPCMemory()
	{
	}

	/// <summary>
	/// npcが生成された時点で一回呼んでね.
	/// </summary>
	public void init()
	{
		_fragments = new Fragment[FRAGMENT_COUNT];
		_moveRateDetails = new float[4];
		reset();
	}

	/// <summary>
	/// ゲーム開始時と初期化時にリセット.
	/// </summary>
	public void reset()
	{
		// Starting at -1 makes the first addMemoryFrag write slot 0.
		_curFragmentIdx	= -1;
		_tmpIdleCnt		= 0;
		_idleRate		= 0.0f;
		_moveRate		= 0.0f;
		if( _moveRateDetails != null ){
			for( int i = 0; i < _moveRateDetails.Length; i++ ){
				_moveRateDetails[i] = 0.0f;
			}
		}
		if( _tmpMoveCnts != null ){
			for( int i = 0; i < _tmpMoveCnts.Length; i++ ){
				_tmpMoveCnts[i] = 0;
			}
		}
		_tmpPutBombCnt = 0;
		_putBombRate = 0.0f;
		if( _fragments != null ){
			// The whole buffer starts counted as idle, matching the cleared slots, so the idle
			// count equals the slot count.
			_tmpIdleCnt = _fragments.Length;
			for( int i = 0; i < _fragments.Length; i++ ){
				_fragments[i].desire = null;
				_fragments[i].cmd.reset();
			}
		}
	}

	/// <summary>
	/// Fragmentを足す.
	/// </summary>
	public void addMemoryFrag( NPCDesire desire, Player.Cmd cmd )
	{
		if( _fragments == null || _fragments.Length <= 0 ) return;

		_curFragmentIdx = ( _curFragmentIdx + 1 ) % _fragments.Length;

		// cmdがNON(何もしなかった)だった時の計算用.
		Player.Cmd curCmd = _fragments[_curFragmentIdx].cmd;
		// The outgoing slot's contribution is removed first so the counts always describe exactly
		// the slots in the buffer. A command can count as both a move and a bomb placement, but
		// only a command that does not exist counts as idle.
		if( curCmd.isExists() ){
			// 移動のカウント.
			if( curCmd.movCmd == Player.MOV_CMD.DIFF ){
				int dirIdx = (int)MapDef.getDir( MapUtility.posToIndex( curCmd.movDiff ) );
				if( 0 <= dirIdx && dirIdx < _tmpMoveCnts.Length ) _tmpMoveCnts[dirIdx]--;
			}

			// ボムのカウント.
			if( curCmd.actCmd == Player.ACT_CMD.PUT_BOMB ){
				_tmpPutBombCnt--;
			}
		}else{
			_tmpIdleCnt --;
		}

		// 記録挿入.
		_fragments[_curFragmentIdx].desire = desire;
		_fragments[_curFragmentIdx].cmd = cmd;

		// ここから下は記録挿入後の計算.
		if( cmd.isExists() ){
			// 移動のカウント.
			if( cmd.movCmd == Player.MOV_CMD.DIFF ){
				int dirIdx = (int)MapDef.getDir( MapUtility.posToIndex( cmd.movDiff ) );
				if( 0 <= dirIdx && dirIdx < _tmpMoveCnts.Length ) _tmpMoveCnts[dirIdx]++;
			}

			// ボムのカウント.
			if( cmd.actCmd == Player.ACT_CMD.PUT_BOMB ){
				_tmpPutBombCnt++;
			}
		}else{
			_tmpIdleCnt ++;
		}

		int count = _fragments.Length;
		// Example: with 10 slots, 3 bomb placements give _putBombRate 0.3, and _moveRate is the
		// sum of the four direction rates.
		_idleRate = (float)_tmpIdleCnt / (float)count;
		_moveRate = 0.0f;
		for( int i = 0; i < _moveRateDetails.Length; i++ ){
			_moveRateDetails[i] = (float)_tmpMoveCnts[i] / (float)count;
			_moveRate += _moveRateDetails[i];
		}
		_putBombRate = (float)_tmpPutBombCnt / (float)count;
	}

	/// <summary>
	/// 待機割合を返す.
	/// </summary>
	public float getIdleRate()
	{
		return _idleRate;
	}

	/// <summary>
	/// 移動割合を返す.
	/// </summary>
	public float getMoveRate()
	{
		return _moveRate;
	}

	/// <summary>
	/// ある方向への移動割合を返す.
	/// </summary>
	public float getMoveRate( MapDef.DIR dir )
	{
		int dirIndex = (int)dir;
		if( _moveRateDetails == null || dirIndex < 0 || dirIndex >= _moveRateDetails.Length ) return 0.0f;
		return _moveRateDetails[dirIndex];
	}

	/// <summary>
	/// 爆弾設置割合を返す.
	/// </summary>
	public float getPutBombRate()
	{
		return _putBombRate;
	}

	/// <summary>
	/// 連続か.
	/// </summary>
	public bool hasRepeatedly()
	{
		if( _fragments == null || _curFragmentIdx < 0 ) return false;

		int maxCnt = _fragments.Length;

		// These indices detect an alternating A, B, A, B pattern in the four newest fragments: the
		// newest differs from the previous one, and each equals the fragment two steps before it.
		// With the newest fragment in slot 0, the comparisons use slots 9, 8 and 7.
		int oneCycleBefore	= ( _curFragmentIdx + maxCnt - 1 ) % maxCnt;
		int twoCycleBefore	= ( _curFragmentIdx + maxCnt - 2 ) % maxCnt;
		int threeCycleBefore	= ( _curFragmentIdx + maxCnt - 3 ) % maxCnt;

		return  ( _fragments[_curFragmentIdx] != _fragments[oneCycleBefore]
			&& _fragments[_curFragmentIdx] == _fragments[twoCycleBefore]
			&& _fragments[oneCycleBefore]  == _fragments[threeCycleBefore] );
	}

	/// <summary>
	/// 指定したコマンドを入力したか.
	/// </summary>
	public bool isEqualCmd( Player.Cmd cmd, int timesBefore )
	{
		// timesBefore 0 is the newest entry, and values up to the buffer length wrap backwards
		// around the ring.
		int idx = ( _curFragmentIdx + _fragments.Length - timesBefore ) % _fragments.Length;
		if( idx < 0 || idx > _fragments.Length ) return false;

		return ( _fragments[idx].cmd == cmd );
	}

	/// <summary>
	/// 指定したコマンドを入力したか.
	/// </summary>
	public Player.Cmd getCmd( int timesBefore )
	{
		// A default Cmd is returned when the index is negative, which happens when timesBefore
		// exceeds the buffer length plus the current index.
		int idx = ( _curFragmentIdx + _fragments.Length - timesBefore ) % _fragments.Length;
		if( idx < 0 || idx > _fragments.Length ) return new Player.Cmd();

		return _fragments[idx].cmd;
	}

	#endregion
}
