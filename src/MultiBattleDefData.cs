using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class MultiBattleDefData : AbstractExcelData<MultiBattleDefData>
{
  [UnityEngine.SerializeField]
  private float _needGameTimeToAcquireParticipationBattleGemsBonus;
  [UnityEngine.SerializeField]
  private int _needPutBombCountToAcquireParticipationBattleGemsBonus;
  [UnityEngine.SerializeField]
  private uint _battleParticipationGemsBonus;

  #region プロパティ
  public float needGameTimeToAcquireParticipationBattleGemsBonus { get { return _needGameTimeToAcquireParticipationBattleGemsBonus; } }
  public int needPutBombCountToAcquireParticipationBattleGemsBonus { get { return _needPutBombCountToAcquireParticipationBattleGemsBonus; } }
  public uint battleParticipationGemsBonus { get { return _battleParticipationGemsBonus; } }
  #endregion

  public MultiBattleDefData() {
  }
  

  /// <summary>
  /// クローン実装.
  /// </summary>
  public override MultiBattleDefData clone() {
    MultiBattleDefData ret = ScriptableObject.CreateInstance<MultiBattleDefData>();
    ret._needGameTimeToAcquireParticipationBattleGemsBonus = _needGameTimeToAcquireParticipationBattleGemsBonus;
    ret._needPutBombCountToAcquireParticipationBattleGemsBonus = _needPutBombCountToAcquireParticipationBattleGemsBonus;
    ret._battleParticipationGemsBonus = _battleParticipationGemsBonus;
    return ret;
  }
}
