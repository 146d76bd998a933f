/*
 * A story-map goal with its own state machine (init, close, open, goaled, end). It owns a
 * GameObject carrying a closed and an opened effect, placed at a map index and able to ride on the
 * floor block beneath it. init stores the shared references and moves to CLOSE, create builds the
 * objects, and open switches to OPEN, which swaps the effects, plays a sound and notifies the
 * listener. In OPEN, each update checks for a living player standing on the goal tile; for
 * FORCE_GOAL_WHEN_CLEARED goals any living player counts instead. That player is handed to
 * GoaledState, whose sub-machine plays the jingle, turns the player toward the camera and starts
 * the win animation and voice. The goal also reports camera targets for the open and goaled
 * phases.
 */
using UnityEngine;


// ゴールクラス.
public class Goal : BattleCameraController.ITargets {
	// ステートインデックス.
	private readonly int STATE_INDEX_OPEN;
	private readonly int STATE_INDEX_GOALED;
	private readonly int STATE_INDEX_END;
	// 中央とみなすしきい値.Mapの生成内でしきい値扱いで使われているのでそれなりにぴったりと入力する必要がある.
	private const float CENTER_THRESHOLD = 0.010000001f;

	// ゴール獲得状態.
	private GoaledState _goaledState;
	// ゴールのタイプ.
	private StoryMapInfoTypedef.GOAL_TYPE _goalType;

	// ステート.
	private FsmSystem _fsm = new FsmSystem();

	// ゲームオブジェクト.
	private GameObject _go;
	// インデックス.
	private IntVector3 _idx = IntVector3.ZERO;

	// 閉じているエフェクト.
	private Effect _closedEff;
	// 開いているエフェクト.
	private Effect _openedEff;

	// マップ.
	private Map _map;
	// プレイヤー.
	private PlayerController _player;
	// カメラ.
	private BattleCameraController _camera;
	// マップ情報.
	private StoryMapInfoDataTable.StoryMapInfoData _storyMapInfo = null;

	// 床ブロック.
	private Block _floorBlock = null;
	// 床ブロックに追従するオフセット.床ブロック上に生成した時点での位置からの差分で入れる.
	private Vector3 _floorBlockOffset = Vector3.zero;

	// ゴールに関するリスナ.
	private IGoalListener _goalListener;

	//=========================================================================
	// プロパティ.
	//=========================================================================
	// オープン済みかどうか.
	public bool isOpend {
		// A goal that has been reached also counts as opened, so open() does nothing once the goal
		// is reached.
		get{ return ( _fsm.isState(STATE_INDEX_OPEN) == true ) || ( isGoaled == true ); }
	}
	// ゴール済みかどうか.
	public bool isGoaled {
		get{ return _fsm.isState(STATE_INDEX_GOALED); }
	}

	//=========================================================================
	// 構造体.
	//=========================================================================
	// ゴールプレハブ.
	public struct GoalPrefabs {
		// 未達成の開始後のエフェクトプレハブ.
		public GameObject closedEffPrefab;
		// 達成時のエフェクトプレハブ.
		public GameObject openedEffPrefab;
	}

	// 定数群.
	private struct SE {
		// ゴールが開く時のSE.
		public const string OPEN = "SE_sty_goal_00";
		// ゴールの成功時のSE.
		public const string GOAL = "SE_jingle_09";
	}
	// ステート.
	private struct STATE {
		public const string INIT = "init";
		public const string CLOSE = "close";
		public const string OPEN = "open";
		public const string GOALED = "goaled";
		public const string END = "end";
	}

	//=========================================================================
	// インターフェース.
	//=========================================================================
	// ゴールに関するリスナ.
	public interface IGoalListener {
		// エフェクトが開かれたときのトリガー.
		void onOpen();
		// ゴールが開始されたときのトリガー.
		void onGoal();
	}

	//=========================================================================
	// 内部クラス.
	//=========================================================================
	// ゴール獲得状態クラス.
	private class GoaledState : IFsmState {
		/// <summary>
		/// Sub-state names for the goal presentation, listed in the order the sub-machine runs
		/// them.
		/// </summary>
		private struct STATE {
			public const string INIT = "init";
			public const string START = "start";
			public const string ROTATE_PLAYER = "rotatePlayer";
			public const string ANIMATION_PLAYER = "animationPlayer";
			public const string END = "end";
		}

		// 親クラス.
		private Goal _parent;

		// ステート.
		private FsmSystem _fsm = new FsmSystem();
		// 名前.
		private string _name = string.Empty;

		// カメラ.
		private BattleCameraController _camera;

		// タイマー.
		private float _timer = 0;
		// ターゲットプレイヤー.
		private Player _targetPlayer = null;


		//=========================================================================
		// プロパティ.
		//=========================================================================
		public string name{
			get{ return _name; }
		}
		public Player targetPlayer {
			get{ return _targetPlayer; }
		}

		//=========================================================================
		// メソッド.
		//=========================================================================
		public GoaledState( string name, Goal parent ){
			// Keeps the owning Goal so the presentation can read its goal type, index, listener
			// and voice type.
			_name = name;
			_parent = parent;

			// ステートの初期化.
			_fsm.init( new IFsmState[] {
				new FsmState( STATE.INIT, null, null, null ),
				new FsmState( STATE.START, new FsmState.Entry(entryStart), new FsmState.Execute(execStart), null ),
				new FsmState( STATE.ROTATE_PLAYER, new FsmState.Entry(entryRotatePlayer), new FsmState.Execute(execRotatePlayer), null ),
				new FsmState( STATE.ANIMATION_PLAYER, new FsmState.Entry(entryAnimationPlayer), new FsmState.Execute(execAnimationPlayer), null ),
				new FsmState( STATE.END, null, null, null ),
			});
			// One execute puts the sub-machine into INIT, the only state from which start accepts
			// a player.
			_fsm.execute();
		}

		// 初期化. camera.
		public void init( BattleCameraController camera ){
			_camera = camera;
		}

		// 開始.
		public bool start( Player targetPlayer ){
			// start is refused while a presentation is running or after it has finished, until
			// exit returns the sub-machine to INIT.
			if( _fsm.isState( STATE.INIT ) == false ){
				return false;
			}
			if( targetPlayer == null ){
				return false;
			}

			// プレイヤーを取得.
			_targetPlayer = targetPlayer;

			// 委譲を開始するように設定.
			_targetPlayer.forceStartEntrustForProduction();
			// The entrust mode is started first, because the position and bomb calls below are the
			// entrust-time variants.
			if( _parent != null ){
				// あたり判定を殺すために、対象プレイヤーの位置をゴールの上に.
				// FORCE_GOAL_WHEN_CLEAREDのタイプの場合はゴールタイルは存在しないので.
				// 上記の処理はスルーする.
				if( _parent._goalType != StoryMapInfoTypedef.GOAL_TYPE.FORCE_GOAL_WHEN_CLEARED ){
					// Places the player exactly on the goal tile. FORCE_GOAL_WHEN_CLEARED goals
					// have no tile, so they skip this.
					_targetPlayer.setPosWhileEntruct( MapUtility.indexToPos( _parent._idx ) );
				}
			}
			// Removes the player's bombs while the player is under entrust.
			_targetPlayer.removeBombWhenEntrust();

			// ステートを開始に.
			_fsm.setState( STATE.START );

			return true;
		}

		// 登録時の処理.
		public void entry( FsmSystem fsm ){
			// do nothing.
		}
		// 更新処理.
		public FsmSystem.ACTION execute( FsmSystem fsm ){
			// The outer machine's execute drives this sub-machine one step per call; it always
			// reports END upward.
			_fsm.execute();
			return FsmSystem.ACTION.END;
		}
		// 解除時の処理.
		public void exit( FsmSystem fsm ){
			// Going back to INIT lets a later start call be accepted again.
			_fsm.setState( STATE.INIT );
			_fsm.execute();
			_fsm.execute();
		}


		//=========================================================================
		// メソッド(ステート用).
		//=========================================================================

		// スタート状態登録処理.
		private void entryStart( FsmSystem fsm ){
			// 親オブジェクトが設定されている場合.
			if( _parent != null ){
				// リスナに再通知.
				if( _parent._goalListener != null ){
					// The listener gets onGoal when the presentation starts, after it already got
					// onOpen when the goal opened.
					_parent._goalListener.onGoal();
				}
			}

			// SEを鳴らす.
			SoundManager soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
			// Played as BGM at 0.5; Goal.end pops this BGM when the game ends.
			soundManager.playAsBGM( SE.GOAL, 0.5f );
		}
		// スタート状態更新処理.
		private FsmSystem.ACTION execStart( FsmSystem fsm ){
			fsm.next();
			// Moves on to ROTATE_PLAYER; unlike the other states, this one returns CONTINUE rather
			// than END.
			return FsmSystem.ACTION.CONTINUE;
		}
		// プレイヤー回転状態登録処理.
		private void entryRotatePlayer( FsmSystem fsm ){
			BattleDefData battleDef = SingletonBase<DefineManager>.getInstance().battleDef;
			// The rotation lasts this long before the win animation starts.
			_timer = battleDef.storyResultStartPlayerAnimDelay;
		}
		// プレイヤー回転状態更新処理.
		private FsmSystem.ACTION execRotatePlayer( FsmSystem fsm ){
			if( ( _targetPlayer == null ) || ( _camera == null ) ){
				// Without a player or a camera, the state never calls next and stays here.
				return FsmSystem.ACTION.END;
			}

			// プレイヤー上に回転を行う.
			BattleDefData battleDef = SingletonBase<DefineManager>.getInstance().battleDef;
			float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;

			// ターゲットと自分の位置により、向きベクトルを求めて.
			Vector3 targetDir = _camera.position - _targetPlayer.pos;
			// Zeroing y keeps the turn around the vertical axis only, so the player never tilts
			// toward the camera's height.
			targetDir.y = 0;
			Quaternion targetLookDir = Quaternion.LookRotation( targetDir.normalized, Vector3.up );
			// Each frame moves by a fraction equal to rate times deltaTime. For example, a rate of
			// 5 and a 0.02 s frame give 0.1, covering 10% of the remaining angle, so the turn
			// eases in.
			Quaternion nextRotation = Quaternion.Lerp( _targetPlayer.rot, targetLookDir, ( battleDef.storyResultRotLerpBySec * deltaTime ) );
			// 回転を設定.
			_targetPlayer.setRotWhileEntruct( nextRotation );

			_timer -= deltaTime;
			// Advances once the timer reaches zero or below; the rotation is still applied on that
			// last frame.
			if( _timer > 0 ){
				return FsmSystem.ACTION.END;
			}
			fsm.next();
			return FsmSystem.ACTION.END;
		}
		private void exitRotatePlayer( FsmSystem fsm ){
			// プレイヤー上に回転を行う.
			if( ( _targetPlayer == null ) || ( _camera == null ) ){
				return;
			}
			// ターゲットと自分の位置により、向きベクトルを求めて.
			Vector3 targetDir = _camera.position - _targetPlayer.pos;
			targetDir.y = 0;
			Quaternion nextRotation = Quaternion.LookRotation( targetDir.normalized, Vector3.up );
			// 回転を設定.
			_targetPlayer.setRotWhileEntruct( nextRotation );
		}
		// アニメーション再生処理.
		private void entryAnimationPlayer( FsmSystem fsm ){
			if( _targetPlayer != null ){
				// アニメーター設定.
				_targetPlayer.setAnimTriggerWhileEntruct( Player.ANIM.TRIG_WIN );

				// The voice depends on the story map's boss type; see getVoiceType.
				if( _parent != null ){
					// ゴール時のボイスを再生.
					_targetPlayer.playVoice( _parent.getVoiceType() );
				}
			}
		}
		private FsmSystem.ACTION execAnimationPlayer( FsmSystem fsm ){
			// Moves to END after the animation trigger, so the presentation is complete and start
			// stays refused until exit.
			fsm.next();
			return FsmSystem.ACTION.END;
		}
	}

	//=========================================================================
	// メソッド.
	//=========================================================================
	// コンストラクタ.
	public Goal(){
		// ゴールの開始状態.
		_goaledState = new GoaledState( "goaled", this );

		// ステートの初期化.
		_fsm.init( new IFsmState[] {
			new FsmState( STATE.INIT, null, null, null ),
			new FsmState( STATE.CLOSE, null, null, null ),
			new FsmState( STATE.OPEN, new FsmState.Entry(entryOpen), new FsmState.Execute(execOpen), null ),
			_goaledState,
			new FsmState( STATE.END, null, null, null ),
		});
		// These indices follow the order of the array above: 0 init, 1 close, 2 open, 3 goaled, 4
		// end. Reordering the array means updating them.
		STATE_INDEX_OPEN = 2;
		STATE_INDEX_GOALED = 3;
		STATE_INDEX_END = 4;
		// Enters INIT so the machine has a defined state before init is called.
		_fsm.execute();
	}

	// 初期化.
	public void init( Map map, PlayerController player, BattleCameraController camera, StoryMapInfoDataTable.StoryMapInfoData storyMapInfo, IGoalListener goalListener=null ){
		_map = map;
		_player = player;
		_camera = camera;
		_storyMapInfo = storyMapInfo;
		_goalListener = goalListener;
		// The presentation needs the camera to turn the player toward it.
		_goaledState.init( _camera );

		// ステートをクローズに設定.
		_fsm.setState( STATE.CLOSE );
		// Executed right away so CLOSE becomes the current state without waiting for update.
		_fsm.execute();
	}
	// 生成.
	public void create( StoryMapInfoTypedef.GOAL_TYPE goalType, IntVector3 idx, GoalPrefabs prefabs, Transform root ){
		// Both prefabs are required; otherwise nothing is created and _go stays null, which the
		// methods that use it check.
		if( ( prefabs.closedEffPrefab == null ) || ( prefabs.openedEffPrefab == null ) ){
			return;
		}
		_goalType = goalType;

		// インデックス記録.
		_idx = idx;

		// ゲームオブジェクトを生成.
		_go = new GameObject("Goal");
		_go.transform.SetParent( root );
		// The goal sits at the world position of its map index.
		_go.transform.position = MapUtility.indexToPos( _idx );

		// エフェクトを生成.
		_closedEff = instantiateEffect( prefabs.closedEffPrefab );
		_openedEff = instantiateEffect( prefabs.openedEffPrefab );

		if( _map != null ){
			// 床ブロックを取得.
			Map.MapElement floorComp = _map.getMapElement( _idx.x, _idx.y - 1, _idx.z );
			// Looks at the element one step below the goal. If that element has no block, the
			// method returns, _floorBlock stays null and the goal never moves.
			if( floorComp!= null ){
				if( floorComp.isExistBlock == false ){
					return;
				}
				_floorBlock = floorComp.block;
				// Offset from the floor block at creation; followFloor adds it back to keep the
				// goal at the same relative spot.
				_floorBlockOffset = _go.transform.position - _floorBlock.getPosition( false );
			}
		}
	}
	// リセット.
	public void reset(){
		// With the map info cleared, getVoiceType falls back to the GOAL voice.
		_storyMapInfo = null;

		// 参照解除.
		_floorBlock = null;

		// エフェクトのクリア前停止.
		stopEff( _closedEff );
		// Both effects are stopped and cleared.
		stopEff( _openedEff );

		// ステートの設定.
		_fsm.setState( STATE.END );
		// In END, end() still pops the BGM, while open() can no longer switch the state.
		_fsm.execute();
	}
	// 破棄.
	public void destroy(){
		// リセット.
		reset();

		if( _go == null ){
			return;
		}

		// オブジェクトを破棄.
		GameObject.Destroy( _go );
		// Cleared so a second destroy returns early instead of destroying again.
		_go = null;
	}

	// 全て表示.
	public void dispAll(){
		// Plays both effects at once, regardless of the goal type.
		playEffect( _openedEff );
		playEffect( _closedEff );
	}
	// 非表示に設定.
	public void hide(){
		stopEff( _openedEff );
		// 閉じられたエフェクトを表示中の場合は動かし続けないといけないので手を加えない.
		if( _goalType == StoryMapInfoTypedef.GOAL_TYPE.NORMAL ){
			playEffect( _closedEff );
		}
		// そうじゃないならエフェクトを停止.
		else{
			stopEff( _closedEff );
		}
	}
	// 表示に設定.
	public void show(){
		// エフェクトを表示.
		stopEff( _closedEff, false );
		// FORCE_GOAL_WHEN_CLEARED goals never show the opened effect.
		if( _goalType != StoryMapInfoTypedef.GOAL_TYPE.FORCE_GOAL_WHEN_CLEARED ){
			playEffect( _openedEff );
		}
	}

	// ゴールを満たした時の演出を開始する.
	public void open(){
		// Does nothing once the goal is open or has been reached, so neither entryOpen nor its
		// sound runs twice.
		if( isOpend == true ){
			return;
		}

		// ステートをオープンに設定.
		_fsm.setState( STATE.OPEN );
		_fsm.execute();
	}
	// ゲーム終了時に呼ぶ想定.
	public void end(){
		// The BGM is popped only from OPEN, GOALED or END, where entryStart may have pushed the
		// jingle; from INIT or CLOSE nothing is popped.
		if(
			( _fsm.isState( STATE_INDEX_OPEN ) == true ) ||
			( _fsm.isState( STATE_INDEX_GOALED ) == true ) ||
			( _fsm.isState( STATE_INDEX_END ) == true ) ){
			SoundManager soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
			soundManager.popBGM( false, 0.5f );
		}
	}

	// 更新. 床を追従する場合があるので.
	public void update(){
		// 床を追従させる.
		followFloor();
		// ステートの更新.
		_fsm.execute();
	}

	// カメラのターゲットを取得.
	public int getCameraTargets( ref Vector3[] targets, int startIndex ){
		// Returns how many entries were written at startIndex: 0 or 1, and 0 when there is no
		// room.
		if( ( targets == null ) || ( targets.Length <= startIndex ) ){
			return 0;
		}
		// ゴール演出中はゴールしたプレイヤーを対象に.
		if( ( _fsm.isState( STATE.GOALED ) == true ) && ( _goaledState.targetPlayer != null ) ){
			targets[startIndex] = _goaledState.targetPlayer.pos;
			return 1;
		}
		// オープン中は通常ゴールの位置を対象に.
		if( _fsm.isState( STATE.OPEN ) == true ){
			// While open, only a NORMAL goal with a created object becomes a camera target.
			if( ( _goalType != StoryMapInfoTypedef.GOAL_TYPE.NORMAL ) || ( _go == null ) ){
				return 0;
			}
			targets[startIndex] = _go.transform.position;
			return 1;
		}
		return 0;
	}


	//=========================================================================
	// メソッド(ステート用).
	//=========================================================================
	// ONオープン状態登録処理.
	private void entryOpen( FsmSystem fsm ){
		// 通常ゴールは開き中のエフェクトの再生がある. クリア時強制ゴールはそれを無効にする.
		if( _goalType != StoryMapInfoTypedef.GOAL_TYPE.FORCE_GOAL_WHEN_CLEARED ){
			// ステートに合わせて再生状態を変更.
			// 閉じているエフェクトを停止.
			stopEff( _closedEff, false );
			// 開いているエフェクトを再生.
			playEffect( _openedEff );

			// SEを再生.
			SoundManager soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
			// The opening sound, like the effect swap, is skipped for FORCE_GOAL_WHEN_CLEARED
			// goals.
			soundManager.play( SE.OPEN, -1f );
		}

		// リスナがある場合に通知.
		if( _goalListener != null ){
			// The listener is notified for every goal type.
			_goalListener.onOpen();
		}
	}
	// ONオープン状態更新処理.
	private FsmSystem.ACTION execOpen( FsmSystem fsm ){
		Player player = null;

		// ゴールと同じマスにプレイヤーが居るかどうかチェック.
		if( _goalType == StoryMapInfoTypedef.GOAL_TYPE.FORCE_GOAL_WHEN_CLEARED ){
			// ゴールタイルを踏まず、クリアした時に自動でゴールになるパターン.
			if( _player != null ){
				// 死んでいないプレイヤーが一人でもいれば、ゴールとみなす.
				for( int i = 0; i < _player.playerMax; ++i ){
					// Players are checked in index order, and the first living one that
					// GoaledState accepts is used.
					Player tmp = _player.getPlayer( i );
					if( ( tmp == null ) || ( tmp.isDead == true ) ){
						continue;
					}
					if( startGoalProduction( tmp ) == true ){
						SoundManager soundManager = SingletonBaseWithGameObject<SoundManager>.getInstance();
						soundManager.playAsBGM( "SE_jingle_09", 0.5f );
						// The break makes sure only one player is handed over, even if start would
						// accept others.
						break;
					}
				}
			}
		}
		// ゴールだとステートを戻す.
		else if( isExistPlayer( _idx, out player ) == true ){
			// Both outcomes return END; a failed start leaves the goal in OPEN so the check runs
			// again next update.
			if( startGoalProduction( player ) == true ){
				return FsmSystem.ACTION.END;
			}
		}

		return FsmSystem.ACTION.END;
	}

	// エフェクトをインスタンス化.
	private Effect instantiateEffect( GameObject prefab ){
		if( prefab == null ){
			return null;
		}
		// インスタンス化.
		GameObject go = GameObject.Instantiate( prefab );
		// A prefab without an Effect component yields null, so that effect is never played or
		// stopped.
		Effect eff = go.GetComponent<Effect>();
		if( eff == null ){
			return null;
		}
		// 親オブジェクトを設定.
		eff.transform.SetParent( _go.transform, false );
		// Parented under _go, so create must build _go before calling this.
		return eff;
	}
	// エフェクトを再生.
	private void playEffect( Effect eff ){
		if( eff == null ){
			return;
		}
		eff.play();
	}
	// エフェクトを停止.
	private void stopEff( Effect eff, bool clear=true ){
		if( eff == null ){
			return;
		}
		eff.stop();
		if( clear == false ){
			return;
		}
		// A default stop also clears the effect; show and entryOpen pass false to skip the clear.
		eff.clear();
	}
	// 指定したインデックスにプレイヤーが存在するかどうかチェック.
	private bool isExistPlayer( IntVector3 idx, out Player existsPlayer ){
		existsPlayer = null;
		
		if( _map == null ){
			return false;
		}
		Map.MapElement mapElement = _map.getMapElement( idx );
		if( mapElement == null ){
			return false;
		}
		// Tests the map element's flag for any player first, before checking individual players.
		if( mapElement.isExistPlayer == false ){
			return false;
		}
		
		// プレイヤーが存在するかチェック.
		if( _player == null ){
			return false;
		}
		// Uses _idx, which followFloor keeps current on a moving floor.
		Vector3 goalPos = MapUtility.indexToPos( _idx );
		// 判定が甘すぎて斜め移動中にマス上を通過しただけでゴールになってしまうので.
		// 速度で距離を減算して誤差を補正する形に.
		for( int i = 0; i < _player.playerMax; ++i ){
			// マップにプレイヤーが居なかったら、すっとばす.
			if( mapElement.isExist( i ) == false ){
				// Players that the map element does not list for this tile are skipped.
				continue;
			}

			Player player = _player.getPlayer( i );
			if( player == null ){
				continue;
			}
			if( player.isDead == true ){
				continue;
			}
			// 斜め移動を考慮しているので誤差が多く含まれる.
			if( ( player.pos - goalPos ).sqrMagnitude >= Mathf.Pow( player.status.speed, 2 ) ){
				// A player counts only if their squared distance is below their squared speed. For
				// example, with speed 0.1 the player must be within 0.1 units of the goal center.
				continue;
			}
			// プレイヤーが存在したので返す.
			existsPlayer = player;
			return true;
		}


		return false;
	}

	// 床ブロックを追従.
	private void followFloor(){
		if( _go == null ){
			return;
		}
		// 床のブロックがない場合は追従が起きない.
		if( _floorBlock == null ){
			return;
		}

		// 床ブロックから現在地を算出.
		Vector3 nextPos = _floorBlock.getPosition( true ) + _floorBlockOffset;
		_go.transform.position = nextPos;
		// The index follows the floor, so tile checks and the goaled-player placement use the tile
		// the goal is on now.
		_idx = MapUtility.posToIndex( nextPos );
	}

	// ゴールの開始を行う.
	private bool startGoalProduction( Player targetPlayer ){
		// Fails while a presentation is already running or when no player is given; the goal then
		// stays in OPEN.
		if( _goaledState.start( targetPlayer ) == false ){
			return false;
		}

		// ステートを設定.
		_fsm.setState( STATE.GOALED );
		// The state is set without execute, so the presentation starts on the next update.
		return true;
	}

	// ゴール時のボイスタイプを取得.
	private Player.VOICE_TYPE getVoiceType(){
		if( _storyMapInfo == null ){
			return Player.VOICE_TYPE.GOAL;
		}
		// NPC and ROBOT bosses give the battle-win voice; any other boss type, or no map info,
		// gives the goal voice.
		switch( _storyMapInfo.appearBossType ){
		case StoryMapInfoTypedef.APPEAR_BOSS_TYPE.NPC:
			// ボスプレイアブル戦ならワインボイス.
			return Player.VOICE_TYPE.BATTLE_WIN;
		case StoryMapInfoTypedef.APPEAR_BOSS_TYPE.ROBOT:
			// ロボットならワインボイス.
			return Player.VOICE_TYPE.BATTLE_WIN;
		default:
			// ゴールボイスの種類を返す.
			return Player.VOICE_TYPE.GOAL;
		}
	}
}
