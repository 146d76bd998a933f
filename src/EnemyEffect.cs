/*
 * Drives an enemy's visual effects through two string-keyed tables built by init from an
 * EnemyComponent. _effects maps keys to Effect arrays supplied by the component; playFromAnim and
 * stopFromAnim act on every effect under a key at once. _createdEffects maps keys to pools of
 * effect instances cloned at init; playFromAI starts one idle instance at a given pose and
 * stopFromAI stops one emitting instance. Until init has run, or after destroy, every play and
 * stop call returns false.
 */
using System.Collections;
using UnityEngine;

public class EnemyEffect
{
    /// <summary>
    /// Effects supplied directly by the component, keyed for animation-driven play and stop.
    /// </summary>
    private Hashtable _effects = null;
    /// <summary>
    /// Pools of instantiated copies, keyed for AI-driven play and stop, one instance per call.
    /// </summary>
    private Hashtable _createdEffects = null;

    public EnemyEffect()
    {

    }

    public void init(EnemyComponent enemyComponent, GameObject rootGo)
    {
        if (enemyComponent == null)
        {
            return;
        }

        // Either table stays null if its input array is null, and calls for that table then return
        // false.
        createEffectTable(enemyComponent.effectInfos);
        instantiateEffect(enemyComponent.effectPrefabInfos, rootGo);
    }

    public void destroy()
    {
        if (_effects != null)
        {
            _effects.Clear();
            _effects = null;
        }

        if (_createdEffects != null)
        {
            _createdEffects.Clear();
            _createdEffects = null;
        }
    }

    public bool playFromAnim(string key)
    {
        // Unknown keys and a missing table both report false rather than throwing.
        if ((_effects == null) || (_effects.Contains(key) == false))
        {
            return false;
        }

        Effect[] effects = _effects[key] as Effect[];
        if (effects == null)
        {
            return false;
        }

        // Null slots are skipped, so true only means the key was found, not that anything played.
        for (int i = 0; i < effects.Length; ++i)
        {
            Effect effect = effects[i];
            if (effect == null)
            {
                continue;
            }
            effect.play();
        }
        return true;
    }

    public bool stopFromAnim(string key, bool needClear)
    {
        if ((_effects == null) || (_effects.Contains(key) == false))
        {
            return false;
        }

        Effect[] effects = _effects[key] as Effect[];
        if (effects == null)
        {
            return false;
        }

        for (int i = 0; i < effects.Length; ++i)
        {
            Effect effect = effects[i];
            if (effect == null)
            {
                continue;
            }

            // Every effect under the key is stopped; needClear additionally calls clear on each
            // one.
            effect.stop();
            if (needClear)
            {
                effect.clear();
            }
        }
        return true;
    }

    public bool playFromAI(string key, Vector3 position, Quaternion rotation, bool isLocal)
    {
        if ((_createdEffects == null) || (_createdEffects.Contains(key) == false))
        {
            return false;
        }

        Effect[] effects = _createdEffects[key] as Effect[];
        if (effects == null)
        {
            return false;
        }

        for (int i = 0; i < effects.Length; ++i)
        {
            Effect effect = effects[i];
            // Instances that are already playing are busy; the pool size limits how many can run
            // at once. With a pool of 3, a fourth call while three are playing returns false.
            if ((effect == null) || effect.isPlaying())
            {
                continue;
            }

            Transform effectTransform = effect.gameObject.transform;
            // isLocal chooses whether the pose is relative to the instance's parent or in world
            // space.
            if (isLocal)
            {
                effectTransform.localPosition = position;
                effectTransform.localRotation = rotation;
            }
            else
            {
                effectTransform.position = position;
                effectTransform.rotation = rotation;
            }

            effect.play();

            // Only one instance starts per call.
            return true;
        }

        return false;
    }

    public bool stopFromAI(string key, bool needClear)
    {
        if ((_createdEffects == null) || (_createdEffects.Contains(key) == false))
        {
            return false;
        }

        Effect[] effects = _createdEffects[key] as Effect[];
        if (effects == null)
        {
            return false;
        }

        // Scans from the end and stops only the last instance that is both playing and emitting,
        // one per call.
        for (int i = (effects.Length - 1); i >= 0; --i)
        {
            Effect effect = effects[i];
            if ((effect == null) || (effect.isPlaying() == false) || (effect.isEmittingEffect() == false))
            {
                continue;
            }

            effect.stop();
            if (needClear)
            {
                effect.clear();
            }
            return true;
        }

        return false;
    }

    private void createEffectTable(AbstractUnitComponent.EffectInfo[] effectInfos)
    {
        if (effectInfos == null)
        {
            return;
        }

        _effects = new Hashtable(effectInfos.Length);
        for (int i = 0; i < effectInfos.Length; ++i)
        {
            AbstractUnitComponent.EffectInfo info = effectInfos[i];
            // Entries with an empty key or no effects are skipped.
            if (string.IsNullOrEmpty(info.key))
            {
                continue;
            }

            if (info.effects == null)
            {
                continue;
            }

            // On duplicate keys the first entry wins and later ones are ignored.
            if (_effects.Contains(info.key))
            {
                continue;
            }
            _effects.Add(info.key, info.effects);
        }
    }

    private void instantiateEffect(AbstractUnitComponent.EffectPrefabInfo[] effectPrefabInfos, GameObject rootGo)
    {
        if ((effectPrefabInfos == null) || (rootGo == null))
        {
            return;
        }

        _createdEffects = new Hashtable(effectPrefabInfos.Length);
        for (int i = 0; i < effectPrefabInfos.Length; ++i)
        {
            AbstractUnitComponent.EffectPrefabInfo info = effectPrefabInfos[i];

            if (string.IsNullOrEmpty(info.key))
            {
                continue;
            }

            if (info.prefab == null)
            {
                continue;
            }

            // A non-positive createNum would make an empty pool, so such entries are skipped.
            if (info.createNum <= 0)
            {
                continue;
            }

            if (_createdEffects.Contains(info.key))
            {
                continue;
            }

            Effect[] createdEffects = new Effect[info.createNum];
            // Instances go under the entry's own parent if one is set, otherwise under rootGo.
            Transform parent = (info.parent != null) ? info.parent : rootGo.transform;

            for (int j = 0; j < info.createNum; ++j)
            {
                GameObject effectGo = UnityEngine.Object.Instantiate(info.prefab.gameObject) as GameObject;
                // Passing false keeps the prefab's local transform relative to the new parent.
                effectGo.transform.SetParent(parent, false);
                // If the clone has no Effect component its slot is null; play and stop skip null
                // slots.
                createdEffects[j] = effectGo.GetComponent<Effect>();
            }

            _createdEffects.Add(info.key, createdEffects);
        }
    }
}
