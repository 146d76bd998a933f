/*
 * Holds a fixed-size array of EscortTarget objects and forwards lifecycle calls to each non-null
 * entry. init allocates and initialises every slot, then create builds the targets in slot order
 * across as many calls as needed, resuming from _createdEscortTargetCount until isCreated holds.
 * resetAll and destroy set that count back to zero, so a later create starts from slot 0 again.
 * update, pause and resume reach every non-null slot, while command reaches only those tracking a
 * given player index.
 */
using UnityEngine;

public class EscortTargetController
{
	#region メンバー変数

	/// <summary>
	/// 護衛対象リスト
	/// </summary>
	EscortTarget[] _escortTargets;

	/// <summary>
	/// 生成済みの護衛対象数
	/// </summary>
	int _createdEscortTargetCount;

	#endregion
	#region プロパティ

	/// <summary>
	/// 護衛対象リスト
	/// </summary>
	public EscortTarget[] escortTargets { get { return _escortTargets; } }
	
	/// <summary>
	/// 護衛対象を生成しきったらtrue
	/// </summary>
	public bool isCreated { get { return ( _escortTargets == null || _escortTargets.Length == _createdEscortTargetCount ); } }

	#endregion
	#region メソッド

	/// <summary>
	/// Each slot receives its own index, the map and the player through EscortTarget.init. The
	/// created count is zeroed here so the next create starts at slot 0. A count of zero yields an
	/// empty array, for which isCreated is true at once.
	/// </summary>
	public void init( Map map, PlayerController player, int escortTargetCount )
	{
		_escortTargets = new EscortTarget[ escortTargetCount ];
		for ( int i = 0; i < _escortTargets.Length; i++ )
		{
			// 護衛対象を作成して初期化
			EscortTarget escortTarget = new EscortTarget();
			escortTarget.init( i, map, player );
			_escortTargets[ i ] = escortTarget;
		}

		_createdEscortTargetCount = 0;
	}

	/// <summary>
	/// Creation is time-sliced: it resumes at the first uncreated slot, pairs slot i with infos[i]
	/// and stops at the shorter of the two arrays. The clock is checked only after a target is
	/// built, so each call creates at least one target even when timeLimit has already passed.
	/// Example: with 5 targets and the limit reached after the second, the count is 2 and the next
	/// call starts at slot 2.
	/// </summary>
	public void create( EscortTarget.CreateInfo[] infos, Transform root, float timeLimit )
	{
		// ガード
		if ( _escortTargets == null || infos == null ) { return; }

		// 護衛対象生成
		for ( int i = _createdEscortTargetCount; i < _escortTargets.Length && i < infos.Length; i++ )
		{
			EscortTarget escortTarget = _escortTargets[ i ];
			if ( escortTarget == null ) { continue; }

			escortTarget.create( infos[ i ], root );

			// 生成済みカウントを加算
			_createdEscortTargetCount ++;

			// 処理時間がリミットを超えていたら、次のフレームの処理に切り替える
			if ( Time.realtimeSinceStartup >= timeLimit ) { return; }
		}
	}

	/// <summary>
	/// 破棄
	/// </summary>
	public void destroy()
	{
		// 護衛対象リスト破棄
		if ( _escortTargets == null ) { return; }
		for ( int i = 0; i < _escortTargets.Length; i++ )
		{
			EscortTarget escortTarget = _escortTargets[ i ];
			if ( escortTarget == null ) { continue; }

			escortTarget.destroy();
			_escortTargets[ i ] = null;
		}
		// With the array null, isCreated reports true and every other method returns early until
		// init is called again.
		_escortTargets = null;
		_createdEscortTargetCount = 0;
	}

	/// <summary>
	/// 全護衛対象をリセット
	/// </summary>
	public void resetAll()
	{
		// ガード
		if ( _escortTargets == null ) { return; }

		// リセット
		for ( int i = 0; i < _escortTargets.Length; i++ )
		{
			EscortTarget escortTarget = _escortTargets[ i ];
			if ( escortTarget == null ) { continue; }

			escortTarget.reset();
		}
		// The EscortTarget objects are kept; only the counter is zeroed, so isCreated turns false
		// and create rebuilds them from slot 0.
		_createdEscortTargetCount = 0;
	}

	/// <summary>
	/// 更新
	/// </summary>
	public void update()
	{
		// 護衛対象更新
		if ( _escortTargets == null ) { return; }
		for ( int i = 0; i < _escortTargets.Length; i++ )
		{
			EscortTarget escortTarget = _escortTargets[ i ];
			if ( escortTarget == null ) { continue; }

			escortTarget.update();
		}
	}

	/// <summary>
	/// 命令
	/// </summary>
	public void command( int playerIndex, EscortTarget.Cmd escortTargetCmd )
	{
		// 指定プレイヤーの護衛対象へ命令
		if ( _escortTargets == null ) { return; }
		for ( int i = 0; i < _escortTargets.Length; i++ )
		{
			EscortTarget escortTarget = _escortTargets[ i ];
			// Targets without a tracked player are never commanded, whatever playerIndex is
			// passed.
			if ( escortTarget == null || escortTarget.trackPlayer == null || escortTarget.trackPlayer.playerIndex != playerIndex ) { continue; }

			escortTarget.command( escortTargetCmd );
		}
	}

	public void pause()
	{
		// 護衛対象一時停止
		if ( _escortTargets == null ) { return; }
		for ( int i = 0; i < _escortTargets.Length; i++ )
		{
			EscortTarget escortTarget = _escortTargets[ i ];
			if ( escortTarget == null ) { continue; }
			
			escortTarget.pause();
		}
	}

	public void resume()
	{
		// 護衛対象一時停止解除
		if ( _escortTargets == null ) { return; }
		for ( int i = 0; i < _escortTargets.Length; i++ )
		{
			EscortTarget escortTarget = _escortTargets[ i ];
			if ( escortTarget == null ) { continue; }

			escortTarget.resume();
		}
	}

	/// <summary>
	/// 生存している護衛対象数の取得
	/// </summary>
	public int getActiveEscortTargetCount()
	{
		// ガード
		if ( _escortTargets == null ) { return 0; }

		// 生存している護衛対象数の加算
		int liveCount = 0;

		// A target that is dead but still in its slot is not counted.
		for ( int i = 0; i < _escortTargets.Length; i++ )
		{
			EscortTarget escortTarget = _escortTargets[ i ];

			// 護衛対象が居ない時はスキップ
			if ( escortTarget == null || escortTarget.isDead ) { continue; }
            liveCount++;
		}

		// Returns 0 before init or after destroy.
		return liveCount;
	}
	
	/// <summary>
	/// Returns null before init, after destroy or for an index outside 0..Length-1.
	/// </summary>
	public EscortTarget getEscortTarget(int index)
	{
		// ガード
		if( _escortTargets == null || index < 0 || index >= _escortTargets.Length ) { return null; }
		
		return _escortTargets[ index ];
	}

	#endregion
}
