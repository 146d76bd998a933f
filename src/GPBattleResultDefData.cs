using UnityEngine;

/// <summary>
/// Holds battle-result timing values as read-only settings, with a clone that copies every field.
/// </summary>
public class GPBattleResultDefData : AbstractExcelData<GPBattleResultDefData> {

	/// <summary>
	/// [秒] キャラ回転補間時間
	/// </summary>
	[SerializeField]
	float _charaRotLerpBySec;
	/// <summary>
	/// Seconds over which the character rotation is interpolated.
	/// </summary>
	public float charaRotLerpBySec { get { return _charaRotLerpBySec; } }
	[SerializeField]
	float _waitRoundFinishUiTime;
	public float waitRoundFinishUiTime { get { return _waitRoundFinishUiTime; } }
	[SerializeField]
	float _waitParfectUiTextWaitTime;
	public float waitParfectUiTextWaitTime { get { return _waitParfectUiTextWaitTime; } }
	[SerializeField]
	float _waitParfectUiPointWaitTime;
	public float waitParfectUiPointWaitTime { get { return _waitParfectUiPointWaitTime; } }
	[SerializeField]
	float _waitCharacterAnimationTime;
	public float waitCharacterAnimationTime { get { return _waitCharacterAnimationTime; } }

	/// <summary>
	/// Copies each field onto a fresh instance from ScriptableObject.CreateInstance, so changing
	/// the clone leaves this one untouched; any field added to the class must be copied here too,
	/// or clones keep its default.
	/// </summary>
	public override GPBattleResultDefData clone() {
		var data = ScriptableObject.CreateInstance<GPBattleResultDefData>();
		data._charaRotLerpBySec = _charaRotLerpBySec;
		data._waitRoundFinishUiTime = _waitRoundFinishUiTime;
		data._waitParfectUiTextWaitTime = _waitParfectUiTextWaitTime;
		data._waitParfectUiPointWaitTime = _waitParfectUiPointWaitTime;
		data._waitCharacterAnimationTime = _waitCharacterAnimationTime;
		return data;
	}
}
