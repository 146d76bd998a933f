/*
 * Builds a radiation process for the given enemy from range, height, penetration, climb and fall
 * limits, step and wait times, and start, loop and end effect keys.
 */
using UnityEngine;

public class EnemyProcessRadiationData : AbstractEnemyProcessData {
	[SerializeField]
	int _range;
	[SerializeField]
	int _height;
	[SerializeField]
	bool _isPenetration;
	[SerializeField]
	int _canClimbHeight;
	[SerializeField]
	int _canFallHeight;
	[SerializeField]
	float _stepTime;
	[SerializeField]
	float _waitTime;
	[SerializeField]
	string _startEffectKey = string.Empty;
	[SerializeField]
	string _loopEffectKey = string.Empty;
	[SerializeField]
	string _endEffectKey = string.Empty;

	/// <summary>
	/// Arguments go in field order; the three effect keys default to empty strings.
	/// </summary>
	public override IEnemyProcess createProcess (Enemy enemy) {
		return new EnemyProcessRadiation (enemy, 
			_range, 
			_height, 
			_isPenetration, 
			_canClimbHeight, 
			_canFallHeight, 
			_stepTime, 
			_waitTime,
            _startEffectKey,
            _loopEffectKey,
            _endEffectKey);
	}
}
