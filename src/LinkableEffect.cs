/*
 * Plays a particle effect at an emission point after a delay, then can keep it following that
 * point. emit resolves the point and starts a state machine that Update ticks each frame.
 * PLAY_WAITING counts _delay down on TimeAdapter time, PLAY moves the effect to the point, plays
 * it and follows it, and IDLE is reached when playback ends or stop is called. isEmitting is true
 * from emit until PLAY exits or stop runs. The states are registered in Awake, so emit relies on
 * Awake having run.
 */
using UnityEngine;

using StateDef = LinkableEffect.STATE;

public class LinkableEffect : Effect {
    public struct STATE {
        /// <summary>
        /// These strings are the state keys registered in Awake and passed to setState.
        /// </summary>
        public const string IDLE          = "idle";
        public const string PLAY_WAITING  = "play_waiting";
        public const string PLAY          = "play";
    }
    #region field
    /// <summary>
    /// 発光地点オブジェクト名
    /// 未指定(空)の場合、発光根のトランスフォームを発光地点とする
    /// FOOTのものを使いたい場合は "FOOT"とする(BATTLE_CHARACTERの子階層にある前提)
    /// ※ "REF_POINT" は指定不可
    /// </summary>
    [SerializeField]
    private string _emitPointObject = string.Empty;

    /// <summary>
    /// Resolved by emit. It stays null when no root is given and the named object is absent or no
    /// name is set, and then PLAY leaves the position as it is.
    /// </summary>
    private Transform _emitPointTransform = null;

    /// <summary>
    /// 経過時間
    /// </summary>
    private float _elapsedTime = 0.0f;
    /// <summary>
    /// 発光されているか
    /// </summary>
    private bool _isEmitting = false;

    /// <summary>
    /// 位置を発光地点に追従させるか
    /// </summary>
    [SerializeField]
    private bool _isLinkPosition = false;
    /// <summary>
    /// 回転を発光地点に追従させるか
    /// </summary>
    [SerializeField]
    private bool _isLinkRotation = false;

    /// <summary>
    /// 発光ディレイ
    /// </summary>
    [SerializeField]
    private float _delay = 0.0f;

    /// <summary>
    /// 発光制御用ステートマシン
    /// </summary>
    private FsmSystem _fsm = new FsmSystem();
    #endregion

    #region property
    /// <summary>
    /// 発光中か
    /// </summary>
    /// <value>更新中判定</value>
    public bool isEmitting {
        get {return _isEmitting;}
    }
    #endregion

    #region public method
    /// <summary>
    /// 発光開始.
    /// </summary>
    /// <param name="emitRoot">発光地点の基準階層</param>
    public void emit(Transform emitRoot) {
        // 発光地点オブジェクト名が指定されている場合、それを発光地点に
        Transform emitPoint = emitRoot;
        // With a name set, emit searches below the root, or the whole scene when there is no root.
        // When nothing is found, the root itself, possibly null, is kept.
        if (!string.IsNullOrEmpty(_emitPointObject)) {
            if(emitRoot != null) {
                Transform findedObject = emitRoot.FindChildRecursively(_emitPointObject);
                if (findedObject != null) {
                    emitPoint = findedObject;
                }
            }
            else {
                GameObject findedObject = GameObject.Find(_emitPointObject);
                if(findedObject != null) {
                    emitPoint = findedObject.transform;
                }
            }
        }
        _emitPointTransform = emitPoint;

        _isEmitting = true;
        _fsm.setState(StateDef.PLAY_WAITING);
    }

    /// <summary>
    /// 停止.
    /// </summary>
    public override void stop() {
        // base.stop only runs while playing, so stopping during the delay just resets state.
        if(isPlaying()) {
            base.stop();
        }
        _isEmitting = false;
        _fsm.setState(StateDef.IDLE);
        _fsm.execute(); // 即時に(ステートを即時で)処理させる
    }
    #endregion

    #region SerializeField method
    protected override void Awake() {
        _fsm.init(
              new FsmState(
                    StateDef.IDLE
                  , null, null, null
                  )
            , new FsmState(
                    StateDef.PLAY_WAITING
                  , entryPlayWaiting, executePlayWaiting, exitPlayWaiting
                  )
            , new FsmState(
                    StateDef.PLAY
                  , entryPlay, executePlay, exitPlay
                  )
            );

        initDefaultSimulationSpeeds();
    }

    private void Update() {
        _fsm.execute();
    }
    #endregion

    #region private method
    private void entryPlayWaiting(FsmSystem fsm) {
        _elapsedTime = _delay;
    }

    private FsmSystem.ACTION executePlayWaiting(FsmSystem fsm) {
        // While particles are paused, the countdown holds for that frame.
        if (isPausedParticles()) {
            return FsmSystem.ACTION.END;
        }
        _elapsedTime -= SingletonBase <TimeAdapter>.getInstance().deltaTime;
        // Example: a delay of 0.5 with a deltaTime of 0.2 leaves 0.3, then 0.1, then -0.1, so PLAY
        // starts on the third frame; the test is strictly below zero.
        if( _elapsedTime < 0.0f) {
            _fsm.setState(StateDef.PLAY);
            return FsmSystem.ACTION.CONTINUE;
        }
        return FsmSystem.ACTION.END;
    }

    private void exitPlayWaiting(FsmSystem fsm) {
        _elapsedTime = 0.0f;
    }

    private void entryPlay(FsmSystem fsm) {
        if(_emitPointTransform != null) {
            // Snap to the point before play so emission starts there even when position linking is
            // off.
            transform.position = _emitPointTransform.position;
        }
        play();
    }

    private FsmSystem.ACTION executePlay(FsmSystem fsm) {
        if (isPausedParticles()) {
            return FsmSystem.ACTION.END;
        }
        if (!isPlaying()) {
            // Switching away from PLAY, whose registered exit callback clears _isEmitting.
            _fsm.setState(StateDef.IDLE);
            return FsmSystem.ACTION.END;
        }

        if(_emitPointTransform != null) {
            if(_isLinkPosition) {
                transform.position = _emitPointTransform.position;
            }
            if(_isLinkRotation) {
                transform.rotation = _emitPointTransform.rotation;
            }
        }
        return FsmSystem.ACTION.END;
    }

    private void exitPlay(FsmSystem fsm) {
        _isEmitting = false;
    }
    #endregion
}
