/*
 * Drives one enemy on the block map. It owns the enemy's GameObject, animator, effects and state
 * machine, and keeps the map cells it occupies marked. init stores the shared controllers; create
 * builds the object from EnemyInfo, registers it on the map and starts the FSM in the appear
 * state; update then runs the FSM, invincibility timer, sound tracking and damage check each
 * frame. AI states and conditions coordinate through the public flags such as stopRequest,
 * moveDecided and stunRequest. create begins with reset, so one instance can be created again
 * after dead.
 */
using System;
using UnityEngine;

public class Enemy : Fire.IInvoker, AnimEventReceiver.IEffectEventInvoker
{
	/// <summary>
	/// Animator parameter hashes are computed once, so the setAnimParam overloads never hash
	/// strings per frame.
	/// </summary>
	public struct ANIM
	{
		public readonly static int FLOAT_SPEED	= Animator.StringToHash("Speed");
		public readonly static int BOOL_IS_JUMP	= Animator.StringToHash("IsJump");
		public readonly static int BOOL_IS_WARP = Animator.StringToHash("IsWarp");
	}

	/// <summary>
	/// Called from dead before the FSM and GameObject are released, so the listener can still read
	/// this enemy.
	/// </summary>
	public interface IActionListener
	{
		void onDeadEnemy(Enemy enemy);
	}

	/// <summary>
	/// FSM state used while entrusted; startEntrust, setPosWhileEntrust and checkDamage all test
	/// the FSM against this name.
	/// </summary>
	public const string ENTRUST_STATE_NAME = "entrust";
	/// <summary>
	/// Size of _playingSeIds. At most this many sound effects are tracked at once; when every slot
	/// is taken, further sounds play untracked.
	/// </summary>
	public const int PLAYING_SE_MAX = 8;

	private int					_id				= 0;

	private IFsmState[]			_states			= null;
	
	private GameObject			_go				= null;
	private Animator			_anim			= null;
	private EnemyEffect			_effect			= null;
	private Map					_map			= null;
	private EnemyController		_enemyCtrl		= null; 
	private PlayerController	_player			= null;
	private InstantController	_instant		= null;
	private FireController		_fire			= null;
	private IntVector3			_index			= IntVector3.ZERO;
	private IntVector3			_dir			= IntVector3.ZERO;
	/// <summary>
	/// Scratch values exposed through tmpF and tmpVec for the AI states; this class only clears
	/// them in reset.
	/// </summary>
	private float				_tmpF			= 0;
	/// <summary>
	/// Counts down by deltaTime in updateInvincibleTime; damage refills it from
	/// _damagedInvincibleTime.
	/// </summary>
	private float				_invincibleTime = 0;
	private int					_life			= 0;
	private float				_moveSpeed		= 0.0f;
	private int					_canClimbHeight = 0;
	private int					_canFallHeight	= 0;
	/// <summary>
	/// Number of stacked cells the enemy occupies, counted upward from _index; contains,
	/// checkDamage and the map entry loops all use it.
	/// </summary>
	private int					_height			= 1;
	private float				_stunTime		= 0;

	private bool				_isJumpedUp		= false;
	private bool				_isInvincible	= false;
	private bool				_movable		= false;
	private bool				_stopRequest	= false;
	private int					_movedCount		= 0;
	private bool				_moveDecided	= false;
	private IEnemyTarget		_target			= null;
	private bool				_stunRequest	= false;
	private bool				_isStun			= false;
	private bool				_changeEntrustRequest = false;
	private bool				_isAttacking	= false;
	private bool				_isDamaged		= false;

	private float				_damagedInvincibleTime	= 0;
	
	private FsmSystem _fsm = new FsmSystem();
	
	/// <summary>
	/// State that endEntrust returns to.
	/// </summary>
	private string				_defaultStateName	= string.Empty;

    private CommonAnimSeEventInvoker _animSeEventInvoker = new CommonAnimSeEventInvoker();

	private Vector3				_tmpVec = Vector3.zero;

	private IActionListener		_aListener		= null;
	private int					_addMaxCount	= 0;
	private int					_addKillCount	= 0;
	private int					_bounceCnt		= 0;
    /// <summary>
    /// Holds SoundManager instance ids; a slot containing INVALID_ID is free for onPlaySe.
    /// </summary>
    private int[]               _playingSeIds   = new int[PLAYING_SE_MAX];

    #region プロパティ

    public bool isInstantiated
	{
		get{return _go != null; }
	}
	public bool isActive
	{
		get{ return _go == null ? false : _go.activeSelf; }
	}
	public Map map
	{
		get { return _map; }
	}
	public PlayerController player
	{
		get { return _player; }
	}
	public InstantController instant
	{
		get { return _instant; }
	}
	public FireController fire
	{
		get { return _fire; }
	}
	public GameObject go
	{
		get { return _go; }
	}
	public Animator anim
	{
		get { return _anim; }
	}
	public EnemyEffect effect
	{
		get { return _effect; }
	}
	public Vector3 pos
	{
		get { return _go == null ? Vector3.zero : _go.transform.position; }
	}
	public IntVector3 idx
	{
		get { return _index; }
		set { _index = value; }
	}
	public IntVector3 forward
	{
		get{ return _dir; }
		set { _dir = value; }
	}
	public int life
	{
		get { return _life; }
	}
	public int height
	{
		get { return _height; }
	}
	public float stunTime
	{
		get { return _stunTime; }
	}
	public float moveSpeed
	{
		get { return _moveSpeed; }
		set { _moveSpeed = value; }
	}
	public int canClimbHeight
	{
		get { return _canClimbHeight; }
		set { _canClimbHeight = value; }
	}
	public int canFallHeight
	{
		get { return _canFallHeight; }
		set { _canFallHeight = value; }
	}

	public float tmpF
	{
		get { return _tmpF; }
		set { _tmpF = value; }
	}
	public Vector3 tmpVec
	{
		get { return _tmpVec; }
		set { _tmpVec = value; }
	}
	// AIが移動可能か
	public bool movable
	{
		get { return _movable; }
		set { _movable = value; }
	}
	public bool stopRequest
	{
		get { return _stopRequest; }
		set { _stopRequest = value; }
	}
	public bool isJumpedUp
	{
		get { return _isJumpedUp; }
		set { _isJumpedUp = value; }
	}
	public int movedCount
	{
		get { return _movedCount;}
		set { _movedCount = value; }
	}
	public bool moveDecided
	{
		get { return _moveDecided; }
		set { _moveDecided = value; }
	}
	public IEnemyTarget target
	{
		get { return _target; }
		set { _target = value; }
	}
	public bool stunRequest
	{
		get { return _stunRequest; }
		set { _stunRequest = value; }
	}
	public bool isStun
	{
		get { return _isStun; }
		set { _isStun = value; }
	}
	public bool changeEntrustRequest
	{
		get { return _changeEntrustRequest; }
		set { _changeEntrustRequest = value; }
	}
	public bool isAttacking
	{
		get { return _isAttacking; }
		set { _isAttacking = value; }
	}
	public bool isDamaged
	{
		get { return _isDamaged; }
	}
	public int bounceCnt
	{
		get { return _bounceCnt; }
		set { _bounceCnt = value; }
	}
	public int id
	{
		get { return _id; }
	}
	public int addMaxCount
	{
		get { return _addMaxCount; }
	}
	public int addKillCount
	{
		get { return _addKillCount; }
	}
	#endregion

	/// <summary>
	/// Stores the shared controllers and listener. reset does not clear them, so they survive dead
	/// and a later create; destroy, however, drops _map, _player and _fire.
	/// </summary>
	public void init(int id, Map map, EnemyController enemy, PlayerController player, InstantController instant, FireController fire, IActionListener actionListener)
	{
		_id			= id;
		_map		= map;
		_enemyCtrl	= enemy;
		_player		= player;
		_instant	= instant;
		_fire		= fire;
		_aListener	= actionListener;
	}
	/// <summary>
	/// Returns false when data, prefab, AI data or states are missing, or when the prefab has no
	/// EnemyComponent (in that case the objects are destroyed first). The prefab instance becomes a
	/// child of a wrapper object named Enemy, and position and facing are set on the wrapper.
	/// </summary>
	public bool create(Transform root, EnemyController.EnemyInfo info, IntVector3 idx, IntVector3 forward)
	{
		reset();

		if(info.data == null){ return false; }

		string enemyName = info.data.name;
		if(info.prefab == null){ return false; }
		EnemyAIData aiData = info.aiData;
		if(aiData == null){ return false; }

		IFsmState[] states		= aiData.createStates(this);
		string defaultStateName	= aiData.defaultStateName;
		string appearStateName	= aiData.appearStateName;
		if(states == null || states.Length <= 0){ return false; }
		
		_go = new GameObject("Enemy");
		GameObject go = UnityEngine.Object.Instantiate(info.prefab);

		if(_go == null || go == null ){ return false; }
		go.transform.SetParent(_go.transform);

		EnemyComponent enemyComp = go.GetComponent<EnemyComponent>();
		if(enemyComp == null)
		{
			destroyGo();
			return false;
		}
		_effect = new EnemyEffect();
		_effect.init(enemyComp, _go);

		if(root != null)
		{
			_go.transform.SetParent(root.transform);
		}
		
		_anim = enemyComp.anim;
		_animSeEventInvoker.init(_anim, onPlaySe);
		
		AnimEventReceiver animEventReceiver = enemyComp.animEventReciever;
		if(animEventReceiver != null)
		{
			animEventReceiver.registerEffectEventInvoker(this);
			animEventReceiver.registerSoundEventInvoker(_animSeEventInvoker);
		}

		_life						= info.data.life;
		_height						= info.data.height;
		_moveSpeed					= info.data.moveSpeed;
		_canClimbHeight				= info.data.canClimbHeight;
		_canFallHeight				= info.data.canFallHeight;
		_stunTime					= info.data.stunTime;
		_damagedInvincibleTime		= info.data.damagedInvincibleTime;
		_dir						= forward;

		_go.transform.position		= MapUtility.indexToPos(idx);
		_go.transform.forward		= MapUtility.indexToPos(forward);
		_index						= idx;
		_addMaxCount				= info.data.addMaxCount;
		_addKillCount				= info.data.addKillCount;

		// Must come after _height and _dir are set, since registration covers _height cells; reset
		// leaves _height at 0, so an earlier call would mark no cells.
		entryToMap(_index); // マップへの登録
		
		_states						= states;
		_defaultStateName			= defaultStateName;
		// The FSM starts in the appear state rather than the default one. execute runs once
		// immediately, so that state acts during creation.
		_fsm.init(_states);
		_fsm.setState(appearStateName);
		_fsm.execute();

		return true;
	}
	/// <summary>
	/// Unlike dead, this clears the map, player and fire references and does not notify the
	/// listener or reset the other fields.
	/// </summary>
	public void destroy()
	{
		_map = null;
		_player = null;
		_fire = null;

		if(_effect != null)
		{
			_effect.destroy();
			_effect = null;
		}

		_fsm.clearAll();
		destroyGo();
	}
	/// <summary>
	/// Notifies the listener first, then releases the FSM and GameObject and clears all per-enemy
	/// fields through reset.
	/// </summary>
	public void dead()
	{
		if(_aListener != null)
		{
			_aListener.onDeadEnemy(this);
		}

		// 参照解除
		_fsm.clearAll();
		destroyGo();
		reset();
	}
	/// <summary>
	/// Returns every per-enemy field to its empty value, destroys the GameObject and effect, and
	/// stops any tracked sound. Map cells registered by entryToMap are not touched here.
	/// </summary>
	public void reset()
	{
		// The index becomes INVALID_INDEX, not ZERO.
		_index						= MapDef.INVALID_INDEX;
		_dir 						= IntVector3.ZERO;
		_states						= null;
		_defaultStateName			= string.Empty;
		_tmpF						= 0;
		_tmpVec						= Vector3.zero;
		_invincibleTime				= 0;
		_life						= 0;
		_moveSpeed					= 0.0f;
		_canClimbHeight				= 0;
		_canFallHeight				= 0;
		_height						= 0;
		_stunTime					= 0;
		_isJumpedUp					= false;
		_isInvincible				= false;
		_movable					= false;
		_stopRequest				= false;
		_movedCount					= 0;
		_moveDecided				= false;
		_target						= null;
		_stunRequest				= false;
		_isStun						= false;
		_changeEntrustRequest		= false;
		_isAttacking				= false;
		_isDamaged					= false;
		_damagedInvincibleTime		= 0;
		_addMaxCount				= 0;
		_addKillCount				= 0;
		_bounceCnt					= 0;

		_fsm.clearAll();
		destroyGo();
		if(_effect != null)
		{
			_effect.destroy();
			_effect = null;
		}

        SoundManager soundManager = SoundManager.getInstance();
        for(int i = 0; i < _playingSeIds.Length; i++)
        {
            int playingSeId = _playingSeIds[i];
            if(playingSeId == SoundManager.INVALID_ID){ continue; }
            soundManager.stop(playingSeId);
            _playingSeIds[i] = SoundManager.INVALID_ID;
        }
    }
	// 一時停止
	public void pause()
	{
		if(!isActive){ return; }

		// アニメの停止
		setAnimSpeed(0.0f);
	}
	// レジューム
	public void resume()
	{
		if(!isActive){ return; }
		// アニメの再開
		setAnimSpeed(1.0f);
	}

	// フレーム毎の更新処理
	public void update()
	{
		if(_go == null){ return; }
		if(!_go.activeSelf){ return; }

		updateFsm();
		updateInvincibleTime();
		updateSe();
		_isDamaged = false;
		checkDamage();
	}
	/// <summary>
	/// Converts the wrapper's world forward back into a cell offset; with no GameObject it returns
	/// (0,0,1).
	/// </summary>
	public IntVector3 getToFrontIndex()
	{
		if(_go == null)
		{ return new IntVector3(0, 0, 1); }
		return MapUtility.posToIndex(_go.transform.forward);
	}
	/// <summary>
	/// Moves the object only while the FSM is in the entrust state. With isRecalcIndex, the cell
	/// under wldPos replaces _index, and map registration moves only when that cell actually
	/// differs.
	/// </summary>
	public void setPosWhileEntrust(Vector3 wldPos, bool isRecalcIndex = false)
	{
		if(!_fsm.isState(ENTRUST_STATE_NAME))
		{
		    return; 
		}
		if(_go != null)
		{
			_go.transform.position = wldPos;
			if(!isRecalcIndex)
			{
				return;
			}
			IntVector3 recalcOldIndex = MapUtility.posToIndex(wldPos);
			if(_index == recalcOldIndex)
			{ return; }
			
			exitFromMap(_index);
			entryToMap(recalcOldIndex);
			_index = recalcOldIndex;
		}
	}
	
	/// <summary>
	/// Life at or below zero counts as dead, so both kill and repeated damage lead here.
	/// </summary>
	public bool isDead()
	{ return _life <= 0; }
	
	/// <summary>
	/// Each hit removes one life and restarts the timer; for example, a damagedInvincibleTime of
	/// 1.5 keeps isInvincible true until 1.5 of accumulated deltaTime has passed.
	/// </summary>
	public void damage()
	{
		_life--;
		_isDamaged = true;
		_invincibleTime = _damagedInvincibleTime;
	}
	
	public int getCanClimbHeight() { return _canClimbHeight; }
	public void setCanClimbHeight(int canClimbHeight) { _canClimbHeight = canClimbHeight; }
	public int getCanFallHeight()
	{ return _canFallHeight; }
	public void setCanFallHeight(int canFallHeight)
	{ _canFallHeight = canFallHeight; }
	
	public IEnemyTarget getTarget()
	{
		return _target;
	}
	public void setTarget(IEnemyTarget target)
	{
		_target = target;
	}
	/// <summary>
	/// True while either the explicit flag is set or the timer is still positive.
	/// </summary>
	public bool isInvincible()
	{
		return _isInvincible || _invincibleTime > 0;
	}
	public void setInvincible(bool isInvincible)
	{
		_isInvincible = isInvincible;
	}

	// 爆風を起こす
	public void explosion(int firepower)
	{
		_fire.explosionRequest(_index, firepower, false, this);
	}
	// スタンを起こす
	public bool stun()
	{
		if(isInvincible()){ return false; }
		_stunRequest = true;
		return true;
	}
	// 殺す
	public void kill()
	{ _life = 0; }

	// 指定したモノの中に存在しているか
	public bool contains(IntVector3 idx)
	{
		return _index.x == idx.x &&
			   _index.z == idx.z &&
		       _index.y + _height > idx.y &&
		      !(_index.y > idx.y);
	}
	
	// 委譲開始
	public bool startEntrust()
	{
		if(!isActive || this.isDead()){ return false; }

		_changeEntrustRequest = true;

		EnemyState aiState = getCurAIState();
		FsmSystem.ACTION act = FsmSystem.ACTION.END;
		while(aiState != null)
		{
			if(!aiState.tryTransitionByTag(_fsm, ENTRUST_STATE_NAME, out act))
			{ break; }
			if(act == FsmSystem.ACTION.CONTINUE)
			{ _fsm.execute(); }
			
			aiState = getCurAIState();
		}
		
		if(_fsm.isState(ENTRUST_STATE_NAME))
		{
			_fsm.execute();
			_changeEntrustRequest = false;
			return true;
		}
		_changeEntrustRequest = false;
		return false;
	}
	
	// 委譲を終了
	public bool endEntrust()
	{
		if(!isActive || this.isDead()){ return false; }

		EnemyState aiState = getCurAIState();
		if(aiState == null){ return false; }
		
		_changeEntrustRequest = true;
		bool isSucceeded = aiState.tryTransitionByStateName(_fsm, _defaultStateName);
		if(isSucceeded)
		{
			_fsm.execute();
		}
		_changeEntrustRequest = false;
		
		return isSucceeded;
	}

	// アニメパラメータを設定
	public void setAnimParam(int paramId, float val)
	{
		if(_anim==null || !_anim.isActiveAndEnabled){ return; }
		_anim.SetFloat(paramId, val);
	}
	public void setAnimParam(int paramId, bool val)
	{
		if(_anim==null || !_anim.isActiveAndEnabled){ return; }
		_anim.SetBool(paramId, val);
	}
	
	// 敵キャラを発生する
	public bool generateEnemy(string name, MapDef.DIR dir)
	{
		if(_enemyCtrl == null) { return false;}
		return _enemyCtrl.create(name, _index, MapDef.getVector(dir));
	}

	// 見た目効果を発生する
	public void emitEffect(AnimationEvent animEvent)
	{
		if(_effect == null){ return; }
		if(animEvent == null || string.IsNullOrEmpty(animEvent.stringParameter)){ return; }
		_effect.playFromAnim(animEvent.stringParameter);
	}
	public void stopEffect(AnimationEvent animEvent)
	{
		if(_effect == null){ return; }
		if(animEvent == null || string.IsNullOrEmpty(animEvent.stringParameter)){ return; }
		_effect.stopFromAnim(animEvent.stringParameter, false);
	}

	// 押す
	public bool requestPush(IntVector3 direction)
	{
		IntVector3 moveToIdx = new IntVector3();
		bool isHited = isHit(direction, out moveToIdx);
		if(isHited){ return false; }

		// マップへの登録を更新
		exitFromMap(_index);
		_index = moveToIdx;
		entryToMap(_index);

		if(_go != null)
		{
			Vector3 movedPos = MapUtility.indexToPos(_index);
			_go.transform.position = movedPos;
		}
		return true;
	}
	// 押された先に移動できるか
	public bool isPushable(IntVector3 direction)
	{
		IntVector3 moveToIdx;
		return !isHit(direction, out moveToIdx);
	}

    // 引数で指定したラベルのサウンドを生成
    public void playSe(string label)
    {
        int instanceId = SoundManager.getInstance().play(label);
        onPlaySe(instanceId);
    }

	// FSM更新
	private void updateFsm()
	{
		if(_fsm == null){ return; }
		_fsm.execute();
	}
	// 無敵時間更新
	private void updateInvincibleTime()
	{
		// The timer keeps falling while either invincibility source holds; a negative value counts
		// as not invincible.
		if(!isInvincible()){ return; }
		_invincibleTime -= TimeAdapter.getInstance().deltaTime;
	}
    // サウンド更新
    private void updateSe()
    {
        SoundManager soundManager = SoundManager.getInstance();
        for(int i = 0; i < _playingSeIds.Length; i++)
        {
            int playingSeId = _playingSeIds[i];
            if(playingSeId == SoundManager.INVALID_ID){ continue; }

            // 再生が止まっていたら無効ID
            if(!soundManager.isPlaying(playingSeId))
            {
                _playingSeIds[i] = SoundManager.INVALID_ID;
            }
            // 再生中だったら位置更新
            else
            {
                soundManager.setQuasi3DSoundSourcePos(playingSeId, pos);
            }
        }
    }

	//  ダメージチェック
	private void checkDamage()
	{
		// No damage is taken while invincible or entrusted. Occupied cells are checked from the
		// feet up: a block inside the body kills, an explosion damages, and the first hit ends the
		// scan. For example, a block in the lower cell kills even if the upper cell is burning.
		if(isInvincible() || _fsm.isState(ENTRUST_STATE_NAME)){ return; }
		
		for(int i = 0; i < _height; i++)
		{
			Map.MapElement me = _map.getMapElement(_index.x, _index.y + i, _index.z);
			if(me == null){ continue; }
			// ブロックと重なったら死亡
			if(me.isExistBlock)
			{
				kill();
				break;
			}
			// 爆弾の爆発に当たったらダメージ判定
			if(me.isExplosion)
			{
				damage();
				break;
			}
		}

		// 真下が地獄だったら即死
		Map.MapElement meDown = _map.getMapElement(_index - IntVector3.AXIS_Y);
		if(
			meDown != null &&
			meDown.isExistBlock &&
			meDown.block.isHell)
		{
			kill();
		}
	}

	// マップへのエントリー
	private void entryToMap(IntVector3 idx)
	{
		if(_map == null){ return; }
		for(int i = 0; i < _height; i++, idx.y++)
		{
			Map.MapElement me = _map.getMapElement(idx);
			if(me == null){ continue; }
			me.entryEnemy(_id, _dir);
		}
	}
	// マップからの離脱
	private void exitFromMap(IntVector3 idx)
	{
		if(_map == null){ return; }
		for(int i = 0; i < _height; i++, idx.y++ )
		{
			Map.MapElement me = _map.getMapElement(idx);
			if(me == null){ continue; }
			me.exitEnemy(_id, _dir);
		}
	}

	// GOの削除
	private void destroyGo()
	{
		if(_go != null)
		{
			UnityEngine.Object.Destroy(_go);
			_go = null;
		}
		
		_anim = null;
	}
	// アニメスピードを設定
	private void setAnimSpeed(float speed)
	{
		if(_anim==null || !_anim.isActiveAndEnabled){ return; }
		_anim.speed = speed;
	}
	// 現在のAIステートを取得
	private EnemyState getCurAIState()
	{
		int curStateIndex = _fsm.curStateIndex;
		if(_states == null || curStateIndex < 0 || curStateIndex >= _states.Length){ return null; }
		return _states[curStateIndex] as EnemyState;
	}
	
	// 移動できるかチェック
	private bool isHit(IntVector3 direction, out IntVector3 moveToIdx)
	{
		// 正面の判定する距離
		// NOTE:すごく走る早い敵を追加する場合はここを変更
		int distance = 1;
		IntVector3 tmpIdx		= _index + direction;
		moveToIdx				= IntVector3.ZERO;

		MapDef.DIR checkDir		= MapDef.getDir(direction);
		bool isFall = false;
		
		for(int i = 0; i < distance; i++, tmpIdx.y++)
		{
			Map.MapElement me = null;

			me = _map.getMapElement(tmpIdx);
			// Mapの外に出ていたら行けない
			if(me == null){ continue; }
			// ブロックが存在してたら行けない
			if(me.isExistBlock){ continue; }
			// 敵キャラがいたら行けない
			if(me.isExistEnemies){ continue; }
			// 爆弾が存在していたら行けない
			if(me.isExistBomb(false)){ continue; }

			// 頭が引っかからないかどうか
			me = _map.getMapElement(tmpIdx.x, tmpIdx.y + 1, tmpIdx.z);
			if(me == null){ continue; }
			// ブロックが存在してたら行けない
			if(me.isExistBlock){ continue; }
			// 敵キャラがいたら行けない
			if(me.isExistEnemies){ continue; }
			// 爆弾が存在していたら行けない
			if(me.isExistBomb(false)){ continue; }
			
			// 下のマスにブロックがあっても下にいけるかどうか
			Map.MapElement meUnderThere = _map.getMapElement(tmpIdx.x, tmpIdx.y - 1, tmpIdx.z);
			if(meUnderThere == null){ continue; }

			// 行き先は坂かどうか
			// 地面なしの場所だったら落下しないといけない
			if(!meUnderThere.isExistBlock)
			{
				isFall = true;
			}
			// 地面がある場合は坂を確認する
			else
			{
				// ブロックの進入可能方向に一致するかどうか
				// 坂でなくても進入可能な方向は全方向　true
				if(!meUnderThere.block.enableEntryObj(checkDir))
				{
					continue;
				}
				moveToIdx = tmpIdx;
			}
		}
		if(isFall)
		{
			if(canFall(_index + direction))
			{
				moveToIdx = _index + direction;
			}
		}
		// OKを返した時には、変更してこちらに格納している
		if(moveToIdx == IntVector3.ZERO)
		{ return true; }
		
		return false;
	}
	// 落ちることができる
	private bool canFall(IntVector3 lowerIndex)
	{
		Map.MapElement me = _map.getMapElement(lowerIndex);

		// マップの外は落ちれない
		if(me == null){ return false;  }

		// ブロックがある所まで降りたら入れない可能性あり
		if(me.isExistBlock)
		{
			// ブロックの上に乗れたら入れる
			Block block = me.block;
			if(block.ridable){ return true; }
			// 地獄ブロックなら落ちられる
			if(block.isHell){ return true; }

			return false;
		}
		// ブロックがない場合は再帰呼び出し
		return canFall(lowerIndex - IntVector3.AXIS_Y);
	}
    // サウンド再生時にコールバック
    private void onPlaySe(int instanceId)
    {
        if(instanceId == SoundManager.INVALID_ID){ return; }

        SoundManager soundManager = SoundManager.getInstance();
        for(int i = 0; i < _playingSeIds.Length;i++)
        {
            if(_playingSeIds[i] != SoundManager.INVALID_ID){ continue; }
            _playingSeIds[i] = instanceId;
            soundManager.setQuasi3DSoundSourcePos(instanceId, pos);
            break;
        }
    }
}
