using UnityEngine;

public class EnemyProcessSequenceData : AbstractEnemyProcessData {
	[SerializeField]
	AbstractEnemyProcessData[] _processDatas;

	/// <summary>
	/// A null or empty list gives a null process. Null entries, and entries that give no process,
	/// are left out, since the sequence ends at its first null slot; the rest keep the asset order.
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
		int count = 0;
		for(int i = 0; i < length; i++) {
			var now = _processDatas[i];
			if(now == null) {
				continue;
			}
			buff[count] = now.createProcess(enemy);
			if(buff[count] != null) {
				count++;
			}
		}
		System.Array.Resize(ref buff, count);
		return new EnemyProcessSequence (buff);
	}
}
