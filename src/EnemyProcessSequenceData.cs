using UnityEngine;

public class EnemyProcessSequenceData : AbstractEnemyProcessData {
	[SerializeField]
	AbstractEnemyProcessData[] _processDatas;

	/// <summary>
	/// A null or empty list gives a null process. Null entries leave null slots, so the sequence
	/// order still follows the asset order.
	/// </summary>
	public override IEnemyProcess createProcess(Enemy enemy) {
		if (_processDatas == null) {
			return null;
		}
		if(_processDatas.Length <= 0) {
			return null;
		}
		int length = _processDatas.Length;
		var buff = new IEnemyProcess[length];
		for(int i = 0; i < length; i++) {
			var now = _processDatas[i];
			if(now == null) {
				continue;
			}
			buff[i] = now.createProcess(enemy);
		}
		return new EnemyProcessSequence (buff);
	}
}
