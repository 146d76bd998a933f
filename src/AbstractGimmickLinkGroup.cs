/*
 * Coordinates linked gimmick effects. A LinkGroupRunner holds an array of AbstractGimmickLinkGroup
 * objects and a two-state FSM, stop and running. runLinkEffect records the base gimmick that set
 * off the link and switches to running. On entering running, every non-null group is marked
 * running and gets onStartEffect. Each updateEffect then calls onUpdateEffect on the groups still
 * running, and ends each one with onEndEffect once it reports COMPLETE. When no group is left
 * running, the base is cleared and the runner returns to stop. Subclasses decide how their target
 * gimmicks are driven by overriding these hooks.
 */
using UnityEngine;

public abstract class AbstractGimmickLinkGroup
{
    public interface ILinkBaseGimmick
    {
        void onLinked(LinkGroupRunner groupRunner);
    }

    public interface ILinkTargetGimmick
    {
        /// <summary>
        /// リンク機能が有効な状態かどうか
        /// </summary>
        bool isActiveLinkTarget { get; }
        bool isRunningLinkEffect { get; }
        void onRunLinkEffect(ILinkBaseGimmick linkBase);
    }

    /// <summary>
    /// execRunning only acts on COMPLETE; any other value keeps the group running for another
    /// update.
    /// </summary>
    public enum EFFECT_STATUS
    {
        COMPLETE = 0,
        CONTINUE,
    }

    // 動作関連
    public class LinkGroupRunner
    {
        // ステータス
        private struct STATE
        {
            public const string STOP = "stop";
            public const string RUNNING = "running";
        }

        /// <summary>
        /// Shared with the groups themselves: the runner flips each group's isRunning flag, and
        /// isRunning() reads those flags back.
        /// </summary>
        private AbstractGimmickLinkGroup[] _groups;
        private ILinkBaseGimmick _linkBase;

        /// <summary>
        /// Has two states, registered in order so that STOP_INDEX 0 is stop and RUNNING_INDEX 1 is
        /// running; the stop state has no callbacks.
        /// </summary>
        private FsmSystem _fsm = new FsmSystem();

        private readonly int STOP_INDEX = 0;
        private readonly int RUNNING_INDEX = 1;

        // コンストラクタ
        public LinkGroupRunner()
        {
            _fsm.init
            (
                new FsmState(STATE.STOP, null, null, null),
                new FsmState(STATE.RUNNING, entryRunning, execRunning, null)
            );
            STOP_INDEX = 0;
            RUNNING_INDEX = 1;
        }

        /// <summary>
        /// Must be called before runLinkEffect, so the running state has groups to drive. The
        /// execute call applies the stop state at once.
        /// </summary>
        public void init(AbstractGimmickLinkGroup[] groups)
        {
            _groups = groups;
            _fsm.setState(STOP_INDEX);
            _fsm.execute(); // 最初の状態に移る

        }

        /// <summary>
        /// Drops the recorded base so that isRunFrom no longer matches it. The group array is kept.
        /// </summary>
        public void reset()
        {
            _linkBase = null;
            _fsm.setState(STOP_INDEX);
            _fsm.execute(); // 最初の状態に移る
        }

        /// <summary>
        /// Refused with false while a run is already in progress, so a second base cannot take
        /// over. A caller should check the result before assuming its effect started.
        /// </summary>
        public bool runLinkEffect(ILinkBaseGimmick linkBase)
        {
            if(_fsm.isState(STOP_INDEX) == false)
            {
                return false;
            }
            
            _linkBase = linkBase;
            _fsm.setState(RUNNING_INDEX);

            return true;
        }

        public void updateEffect()
        {
            _fsm.execute();
        }

        /// <summary>
        /// Compares by reference. While stopped, _linkBase is null, so this is true only for a null
        /// argument.
        /// </summary>
        public bool isRunFrom(ILinkBaseGimmick linkBase)
        {
            return linkBase == _linkBase;
        }

        /// <summary>
        /// リンクグループが起動中の状態かどうか
        /// </summary>
        /// <returns><c>true</c>, if running was ised, <c>false</c> otherwise.</returns>
        public bool isRunning()
        {
            // Reports the groups' own flags, not the FSM state. A null array or an array of only
            // null entries counts as not running.
            if(_groups == null)
            {
                return false;
            }

            for(int i = 0;i < _groups.Length;++ i)
            {
                AbstractGimmickLinkGroup group = _groups[i];
                if(group == null)
                {
                    continue;
                }

                if(group.isRunning)
                {
                    return true; // 一つでも起動している
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the flag before onStartEffect, so a group already reads as running inside its own
        /// start hook.
        /// </summary>
        private void entryRunning(FsmSystem fsm)
        {
            if(_groups == null)
            {
                return;
            }

            for(int i = 0;i < _groups.Length;++ i)
            {
                AbstractGimmickLinkGroup group = _groups[i];
                if(group == null)
                {
                    continue;
                }

                group.isRunning = true;

                group.onStartEffect(_linkBase);
            }
        }

        private FsmSystem.ACTION execRunning(FsmSystem fsm)
        {
            if(_groups == null)
            {
                _fsm.setState(STOP_INDEX);
                return FsmSystem.ACTION.CONTINUE;
            }

            // Starts from the full length and counts down for null, finished and just-completed
            // groups. Example: three groups, one null, one returning COMPLETE this update, one
            // returning CONTINUE gives 3 - 1 - 1 = 1, so the runner stays running.
            int runningCount = _groups.Length;
            for(int i = 0;i < _groups.Length;++ i)
            {
                AbstractGimmickLinkGroup group = _groups[i];
                if(group == null || (! group.isRunning))
                {
                    -- runningCount;
                    continue;
                }

                EFFECT_STATUS status = group.onUpdateEffect(_linkBase);
                switch(status)
                {
                case EFFECT_STATUS.COMPLETE:
                    {
                        group.onEndEffect(_linkBase);
                        group.isRunning = false;
                        -- runningCount;
                    }
                    break;
                }
            }

            // The base is cleared before going back to stop, so runLinkEffect can accept a new
            // base. Both paths that change state return CONTINUE; staying in running returns END.
            if(runningCount <= 0)
            {
                _linkBase = null;

                _fsm.setState(STOP_INDEX);
                return FsmSystem.ACTION.CONTINUE;
            }

            return FsmSystem.ACTION.END;
        }
    }

    // プロパティ
    public string[] linkBaseTypes { get { return _linkBaseTypes; } }
    public string[] linkTargetTypes { get { return _linkTargetTypes; } }

    /// <summary>
    /// Public setter because LinkGroupRunner, not the group, drives this flag during a run.
    /// </summary>
    public bool isRunning { get { return _isRunning; } set { _isRunning = value; } }

    protected ILinkTargetGimmick[] linkTargetGimmicks { get { return _linkTargetGimmicks; } }

    // private
    private ILinkTargetGimmick[] _linkTargetGimmicks;
    private string[] _linkBaseTypes;
    private string[] _linkTargetTypes;

    private bool _isRunning;

    // コンストラクタ
    protected AbstractGimmickLinkGroup()
    {
    }

    /// <summary>
    /// The only place the type arrays are set. T needs a parameterless constructor because the base
    /// constructor is protected.
    /// </summary>
    public static AbstractGimmickLinkGroup create<T>(string[] linkBaseTypes, string[] linkTargetTypes) where T:AbstractGimmickLinkGroup, new()
    {
        T group = new T();

        group._linkBaseTypes = linkBaseTypes;
        group._linkTargetTypes = linkTargetTypes;

        return group;
    }

    /// <summary>
    /// Stores the targets first, so the subclass hook init() can already read linkTargetGimmicks.
    /// </summary>
    public void init(ILinkTargetGimmick[] linkTargetGimmicks)
    {
        _linkTargetGimmicks = linkTargetGimmicks;

        init();
    }

    /// <summary>
    /// Leaves the base and target type arrays in place, so isLinkBase and isLinkTarget still work
    /// after a reset.
    /// </summary>
    public virtual void reset()
    {
        _linkTargetGimmicks = null;
        _isRunning = false;
    }

    /// <summary>
    /// 起動開始処理
    /// </summary>
    /// <param name="linkBase">エフェクト実行起点ギミック</param>
    public virtual void onStartEffect(ILinkBaseGimmick linkBase)
    {
    }

    /// <summary>
    /// 起動更新処理
    /// </summary>
    /// <param name="linkBase">エフェクト実行起点ギミック</param>
    public virtual EFFECT_STATUS onUpdateEffect(ILinkBaseGimmick linkBase)
    {
        // By default a group finishes on its first update, so the runner calls onEndEffect in that
        // same pass.
        return EFFECT_STATUS.COMPLETE;
    }

    /// <summary>
    /// 起動終了処理
    /// </summary>
    /// <param name="linkBase">エフェクト実行起点ギミック</param>
    public virtual void onEndEffect(ILinkBaseGimmick linkBase)
    {
    }

    /// <summary>
    /// ギミックのリソースタイプがリンク起点かどうか
    /// </summary>
    /// <returns><c>true</c>, if link base was ised, <c>false</c> otherwise.</returns>
    /// <param name="resourceType">ギミックのリソースタイプ</param>
    public bool isLinkBase(string resourceType)
    {
        // Linear search using string equality. A null array or a type not in it gives false;
        // duplicates make no difference.
        if(_linkBaseTypes == null)
        {
            return false;
        }

        for(int i = 0;i < _linkBaseTypes.Length;++ i)
        {
            if(_linkBaseTypes[i] == resourceType)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// ギミックのリソースタイプがリンク対象かどうか
    /// </summary>
    /// <returns><c>true</c>, if link target was ised, <c>false</c> otherwise.</returns>
    /// <param name="resourceType">ギミックのリソースタイプ</param>
    public bool isLinkTarget(string resourceType)
    {
        if(_linkTargetTypes == null)
        {
            return false;
        }

        for(int i = 0;i < _linkTargetTypes.Length;++ i)
        {
            if(_linkTargetTypes[i] == resourceType)
            {
                return true; // 対象として存在する
            }
        }

        return false; // 対象として存在しない
    }

    /// <summary>
    /// Hook called from init(ILinkTargetGimmick[]) after the targets are stored; it is empty here.
    /// </summary>
    protected virtual void init()
    {
    }
}
