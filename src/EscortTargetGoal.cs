/*
 * Implements Goal.IGoalListener by watching whether every escort target stands inside one of the
 * map's goal areas and then driving their goal animations. init stores the controller and area
 * data and sizes the effect array; create converts area grid bounds to world positions and spawns
 * one effect per effect entry. update polls isGoalAllEscortTarget until it returns true, after
 * which _isGoal stays latched and update turns each target toward its tracked player every frame.
 * create has to run before a goal can be detected, because _goalAreas stays null until then.
 */
using UnityEngine;

/// <summary>
/// ゴールに到着で報酬画面へ移行する
/// </summary>
public class EscortTargetGoal : Goal.IGoalListener
{
    /// <summary>
    /// 護衛対象コントローラ
    /// </summary>
    private EscortTargetController _escortTarget;

    /// <summary>
    /// ゴールエリアデータ
    /// </summary>
    private RuntimeMapData.EscortTargetGoalAreaData[] _areas;

    /// <summary>
    /// ゴールエリアのワールド座標
    /// </summary>
    private Area[] _goalAreas;

    /// <summary>
    /// エフェクト
    /// </summary>
    private Effect[] _effects;

    /// <summary>
    /// ゴールしているか
    /// </summary>
    private bool _isGoal;

    /// <summary>
    /// 護衛対象を格納しているコントローラとゴールエリアの情報で初期化
    /// </summary>
    public void init(EscortTargetController escortTarget, RuntimeMapData.EscortTargetGoalAreaData[] areas)
    {
        // The effect array gets one slot per effect of every goal area, so each one can be
        // destroyed later.
        _escortTarget = escortTarget;
        _areas = areas;
        if (_areas != null)
        {
            int effectCount = 0;
            for (int i = 0; i < _areas.Length; ++i)
            {
                // Areas with null effectDatas add no slots; for example, areas holding 2, null and
                // 3 effects give 5 slots.
                if (_areas[i].effectDatas != null) { effectCount += _areas[i].effectDatas.Length; }
            }
            _effects = new Effect[effectCount];
        }
    }

    /// <summary>
    /// エフェクトを生成
    /// </summary>
    public void create(GameObject prefab, GameObject root)
    {
        // Returning here leaves _goalAreas null, so isGoalAllEscortTarget keeps returning false.
        if (_escortTarget == null || _areas == null) { return; }
        if (prefab == null) { return; }

        _goalAreas = new Area[_areas.Length];
        int effectIndex = 0;

        for (int i = 0; i < _areas.Length; ++i)
        {
            var area = _areas[i];
            var effDatas = area.effectDatas;
            // Area is a struct, so the array elements are written in place; the grid indices of
            // the two corners become world positions.
            _goalAreas[i].min = MapUtility.indexToPos(area.minIndex);
            _goalAreas[i].max = MapUtility.indexToPos(area.maxIndex);

            if (effDatas == null) { continue; }
            for (int j = 0; j < effDatas.Length; ++j)
            {
                var effData = effDatas[j];

                GameObject go = (GameObject)GameObject.Instantiate(prefab);
                if (go == null) { continue; }

                // The parent is set without keeping world position, and the next line then sets
                // the world position, so the effect ends up at effData.pos whatever root is.
                if (root != null) { go.transform.SetParent(root.transform, false); }

                go.transform.position = effData.pos;

                // エフェクトを再生
                Effect effect = go.GetComponent<Effect>();
                if (effect == null) { continue; }

                effect.setParticleScale(effData.scale);
                effect.play();

                // 破棄時に削除できるよう保持
                if (_effects != null && _effects.isValidIndex(effectIndex))
                {
                    // Each effect gets its own slot so all of them are kept for destroy.
                    _effects[effectIndex++] = effect;
                }
            }
        }
    }

    /// <summary>
    /// リソースの破棄
    /// </summary>
    public void destroy()
    {
        _escortTarget = null;
        _areas = null;

        if (_effects != null)
        {
            for (int i = 0; i < _effects.Length; ++i)
            {
                Effect effect = _effects[i];
                if (effect == null) { continue; }

                GameObject.Destroy(effect.gameObject);
                _effects[i] = null;
            }
            _effects = null;
        }

        // Clearing the latch makes isEnable false and stops update from running the goal
        // production.
        _isGoal = false;
    }

    /// <summary>
    /// 更新
    /// </summary>
    public void update()
    {
        // Once _isGoal is true it is never re-evaluated, so a target leaving the area afterwards
        // does not undo the goal.
        if (_isGoal == false)
        {
            // ゴールしていないなら判定を実行
            _isGoal = this.isGoalAllEscortTarget();
        }
        else
        {
            // ゴールしたら演出
            this.updateEscortTargetGoalProduction();
        }
    }

    /// <summary>
    /// 動作中ならtrue
    /// </summary>
    public bool isEnable()
    {
        // True only after every target has been detected inside a goal area.
        return _isGoal;
    }

    /// <summary>
    /// ゴール条件を達成した時に呼ばれる
    /// </summary>
    public void conditionAchieved()
    {
        // 護衛対象の全てに対し、ゴール演出実行命令を送る
        if (_escortTarget == null || _escortTarget.escortTargets == null) { return; }
        // Each target is put into entrust mode first and then given the goal trigger.
        foreach (var escortTarget in _escortTarget.escortTargets)
        {
            if (escortTarget == null) { continue; }

            escortTarget.startEntrust();
            escortTarget.setAnimTriggerWhileEntruct(EscortTarget.ANIM.TRIG_GOAL);
        }
    }

    /// <summary>
    /// 開放時に呼ばれる
    /// </summary>
    public void onOpen() { }

    /// <summary>
    /// ゴール時に呼ばれる
    /// </summary>
    public void onGoal()
    {
        // 護衛対象の追われているプレイヤーがゴールしたことを知らせる
        if (_isGoal == false) { return; }
        // Does nothing until update has latched the goal.
        if (_escortTarget == null) { return; }
        EscortTarget[] escortTargets = _escortTarget.escortTargets;
        if (escortTargets == null) { return; }

        for (int i = 0; i < escortTargets.Length; ++i)
        {
            EscortTarget escortTarget = escortTargets[i];
            if (escortTarget == null) { continue; }

            // The player-goal flag is set before the trigger, so both are in place when the goal
            // trigger is applied.
            escortTarget.setAnimBoolWhileEntruct(EscortTarget.ANIM.BOOL_IS_PLAYER_GOAL, true);
            escortTarget.setAnimTriggerWhileEntruct(EscortTarget.ANIM.TRIG_GOAL);
        }
    }

    /// <summary>
    /// 全護衛対象がゴールしているか
    /// </summary>
    private bool isGoalAllEscortTarget()
    {
        // ガード
        if (_escortTarget == null || _escortTarget.escortTargets == null || _escortTarget.escortTargets.Length <= 0 ||
            _goalAreas == null || _goalAreas.Length <= 0)
        {
            // An empty target list or no goal areas never counts as a goal.
            return false;
        }

        // 全護衛対象に対し座標比較
        foreach (var escortTarget in _escortTarget.escortTargets)
        {
            // ガード
            if (escortTarget == null) { continue; }
            // Null slots are skipped, but a single dead or untracked target fails the whole check.
            if (escortTarget.isDead || escortTarget.trackPlayer == null) { return false; }

            // ゴールエリアに居るか
            Vector3 pos = escortTarget.pos;
            bool isStayGoalArea = false;
            for (int j = 0; j < _goalAreas.Length; ++j)
            {
                var goalArea = _goalAreas[j];
                // Only x and z are compared and the bounds are inclusive; with min.x 0 and max.x
                // 4, pos.x 4 is inside and 4.1 is outside.
                if (pos.x < goalArea.min.x || goalArea.max.x < pos.x ||
                    pos.z < goalArea.min.z || goalArea.max.z < pos.z)
                {
                    continue;
                }

                isStayGoalArea = true;
                break;
            }

            // ゴールエリアに居ないならゴールしていないので false
            if (isStayGoalArea == false)
            {
                return false;
            }
        }

        // Reached only when every non-null target lies inside some area.
        return true;
    }

    /// <summary>
    /// 護衛対象ゴール演出
    /// </summary>
    private void updateEscortTargetGoalProduction()
    {
        // 護衛対象の向きを追われているプレイヤーに向ける
        if (_isGoal == false) { return; }
        if (_escortTarget == null) { return; }
        EscortTarget[] escortTargets = _escortTarget.escortTargets;
        if (escortTargets == null) { return; }

        // The per-second rate is scaled by the frame time; a rate of 5 at a deltaTime of 0.02
        // gives 0.1, turning each target a tenth of the remaining way per frame.
        float rotLerp = SingletonBase<DefineManager>.getInstance().battleDef.storyResultRotLerpBySec * SingletonBase<TimeAdapter>.getInstance().deltaTime;
        for (int i = 0; i < escortTargets.Length; ++i)
        {
            EscortTarget escortTarget = escortTargets[i];
            if (escortTarget == null || escortTarget.trackPlayer == null) { continue; }

            Vector3 dir = escortTarget.trackPlayer.pos - escortTarget.pos;
            // Zeroing y keeps the turn about the vertical axis only, so targets do not tilt toward
            // a player above or below them.
            dir.y = 0;

            // Vector2.up converts implicitly to the world up vector (0,1,0).
            Quaternion next = Quaternion.LookRotation(dir.normalized, Vector2.up);
            escortTarget.setRotWhileEntrust(Quaternion.Lerp(escortTarget.rot, next, rotLerp));
        }
    }

    /// <summary>
    /// ゴールエリア
    /// </summary>
    private struct Area
    {
        /// <summary>
        /// World-space corners converted from the area's min and max grid indices.
        /// </summary>
        public Vector3 min;
        public Vector3 max;
    }
}
