/*
 * Holds a fall-height override and wraps it in a change-parameter entry on request.
 */
using UnityEngine;

public class EnemyProcessChangeParamCanFallHeightData : AbstractEnemyProcessChangeParamSubProcessData {
    [SerializeField]
    int _canFallHeight;
    public override EnemyProcessChangeParam.IChangeParam getChangeParam() {
        return new EnemyProcessChangeParam.ChangeParamCanFallHeight(_canFallHeight);
    }
}
