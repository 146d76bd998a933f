using UnityEngine;

/// <summary>
/// Holds battle timing and rate settings as read-only values, with a clone that copies every field
/// into a new instance.
/// </summary>
public class GPBattleDefData : AbstractExcelData<GPBattleDefData> {
	/// <summary>
	/// [秒] 次にアイテムを供給するまでのインターバル
	/// </summary>
	[SerializeField]
	float _supplyBlockInterval;
	/// <summary>
	/// Seconds until the next item supply.
	/// </summary>
	public float supplyBlockInterval { get { return _supplyBlockInterval; } }

	/// <summary>
	/// [0~100%] ブロックの補充率
	/// リポップで追加するブロックの割合のこと
	/// </summary>
	[SerializeField]
	int _repopBlockPutRate;
	/// <summary>
	/// Percent of blocks added on a repop.
	/// </summary>
	public int repopBlockPutRate { get { return _repopBlockPutRate; } }

	/// <summary>
	/// [0~100%] ブロックの補充率
	/// リポップで追加するブロックの割合のこと
	/// </summary>
	[SerializeField]
	int _repopBlockItemPutRate;
	/// <summary>
	/// Percent value in the same 0 to 100 range as the field above.
	/// </summary>
	public int repopBlockItemPutRate { get { return _repopBlockItemPutRate; } }

	/// <summary>
	/// [秒] 次にブロックをリポップするまでのインターバル
	/// </summary>
	[SerializeField]
	float _repopBlockDelay;
	/// <summary>
	/// Seconds until the next block repop.
	/// </summary>
	public float repopBlockDelay { get { return _repopBlockDelay; } }

	/// <summary>
	/// [秒] ブロックが消えてから復活するまでの時間
	/// </summary>
	[SerializeField]
	float _repopBlockInterval;
	/// <summary>
	/// Seconds from a block vanishing to its return.
	/// </summary>
	public float repopBlockInterval { get { return _repopBlockInterval; } }

	/// <summary>
	/// [秒] ブロックリポップ前に予告するための落下マーカーを表示する時間
	/// </summary>
	[SerializeField]
	float _repopBlockFallMarkerInteval;
	/// <summary>
	/// Seconds the falling marker shows before a repop.
	/// </summary>
	public float repopBlockFallMarkerInteval { get { return _repopBlockFallMarkerInteval; } }

	/// <summary>
	/// [秒] プレイヤーが死んでから復活するまでの時間
	/// </summary>
	[SerializeField]
	float _playerRespawnTime;
	/// <summary>
	/// Seconds from a player's death to respawn.
	/// </summary>
	public float playerRespawnTime { get { return _playerRespawnTime; } }

	/// <summary>
	/// [秒] プレイヤーが死んだ時にブロックをまき散らす感覚
	/// </summary>
	[SerializeField]
	float _spreadItemByDeadInterval;
	/// <summary>
	/// Seconds between items scattered on a player's death.
	/// </summary>
	public float spreadItemByDeadInterval { get { return _spreadItemByDeadInterval; } }
	[SerializeField]
	float _uiInWaitTime;
	public float uiInWaitTime { get { return _uiInWaitTime; } }
	[SerializeField]
	float _uiRuleDispTime;
	public float uiRuleDispTime { get { return _uiRuleDispTime; } }
	[SerializeField]
	float _playCharaVoiceDelay;
	public float playCharaVoiceDelay { get { return _playCharaVoiceDelay; } }
	[SerializeField]
	float _uiBattleStartCountDownTime;
	public float uiBattleStartCountDownTime { get { return _uiBattleStartCountDownTime; } }
	[SerializeField]
	float _moveMvpSeInterval;
	public float moveMvpSeInterval { get { return _moveMvpSeInterval; } }

	/// <summary>
	/// Copies each field one by one onto a fresh instance made with
	/// ScriptableObject.CreateInstance, so the copy is a separate asset object and edits to it
	/// leave this one untouched. A field added to the class must also be copied here, or clones
	/// keep that field's default value while the source keeps its own.
	/// </summary>
	public override GPBattleDefData clone() {
		var data = ScriptableObject.CreateInstance<GPBattleDefData>();
		data._supplyBlockInterval = _supplyBlockInterval;
		data._repopBlockPutRate = _repopBlockPutRate;
		data._repopBlockItemPutRate = _repopBlockItemPutRate;
		data._repopBlockDelay = _repopBlockDelay;
		data._repopBlockInterval = _repopBlockInterval;
		data._repopBlockFallMarkerInteval = _repopBlockFallMarkerInteval;
		data._playerRespawnTime = _playerRespawnTime;
		data._spreadItemByDeadInterval = _spreadItemByDeadInterval;
		data._uiInWaitTime = _uiInWaitTime;
		data._uiRuleDispTime = _uiRuleDispTime;
		data._playCharaVoiceDelay = _playCharaVoiceDelay;
		data._uiBattleStartCountDownTime = _uiBattleStartCountDownTime;
		data._moveMvpSeInterval = _moveMvpSeInterval;
		return data;
	}
}
