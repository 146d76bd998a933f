/*
 * Builds a change-parameter process that applies the listed parameter overrides around an inner
 * process built from another asset.
 */
using UnityEngine;

public class EnemyProcessChangeParamData : AbstractEnemyProcessData {
	[SerializeField]
	AbstractEnemyProcessData _processData;
	[SerializeField]
	AbstractEnemyProcessChangeParamSubProcessData[] _changeParamDatas;
	public override IEnemyProcess createProcess(Enemy enemy) {
		// If no inner asset is set, the wrapper gets null as its inner process.
		return new EnemyProcessChangeParam(creatreChangeParams(), _processData == null ? null : _processData.createProcess(enemy));
	}
	/// <summary>
	/// A null list gives null; a null entry leaves a null slot at its index, so slots keep the
	/// asset order.
	/// </summary>
	EnemyProcessChangeParam.IChangeParam[] creatreChangeParams() {
		if (_changeParamDatas == null) {
			return null;
		}
		int length = _changeParamDatas.Length;
		var buff = new EnemyProcessChangeParam.IChangeParam[length];
		for(int i = 0; i < length; i++) {
			var now = _changeParamDatas[i];
			if(now == null) {
				continue;
			}
			buff[i] = now.getChangeParam();
		}
		return buff;
	}
}
