/*
 * Exposes the serialized effect arrays through getter-only properties, so EnemyEffect.init can
 * build its keyed effect table and instantiated effect pools from them.
 */
using UnityEngine;

public partial class EnemyComponent : AbstractUnitComponent
{
    [SerializeField]
    private EffectInfo[] _effectInfos = null;
    [SerializeField]
    private EffectPrefabInfo[] _effectPrefabInfos = null;

    public EffectInfo[] effectInfos
    {
        get
        {
            return _effectInfos;
        }
    }

    public EffectPrefabInfo[] effectPrefabInfos
    {
        get
        {
            return _effectPrefabInfos;
        }
    }
}
