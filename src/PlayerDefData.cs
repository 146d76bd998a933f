using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class PlayerDefData : AbstractExcelData<PlayerDefData> {
  [UnityEngine.SerializeField]
  private int _baseFirePower;
  [UnityEngine.SerializeField]
  private int _maxFirePower;
  [UnityEngine.SerializeField]
  private int _baseBombMax;
  [UnityEngine.SerializeField]
  private int _maxBombMax;
  [UnityEngine.SerializeField]
  private int _maxSpecialBombMax;
  [UnityEngine.SerializeField]
  private float _baseSpeed;
  [UnityEngine.SerializeField]
  private float _addSpeed;
  [UnityEngine.SerializeField]
  private int _baseSpeedLv;
  [UnityEngine.SerializeField]
  private int _maxSpeedLv;
  [UnityEngine.SerializeField]
  private float _waitTimeToSpIdle;
  [UnityEngine.SerializeField]
  private float _waitTimeIntervalSpIdle;
  [UnityEngine.SerializeField]
  private float _leapDeadIV;
  [UnityEngine.SerializeField]
  private float _leapDeadAngle;
  [UnityEngine.SerializeField]
  private UnityEngine.Vector3 _leapDeadG = UnityEngine.Vector3.zero;
  [UnityEngine.SerializeField]
  private float _dyingTime;
  [UnityEngine.SerializeField]
  private float _respawnInvincibleTime;
  [UnityEngine.SerializeField]
  private float _moveSlantDot;
  [UnityEngine.SerializeField]
  private float _moveNoSlideHalf;
  [UnityEngine.SerializeField]
  private float _moveCornerChamfer;
  [UnityEngine.SerializeField]
  private float _punchWait;
  [UnityEngine.SerializeField]
  private float _postPunchWait;
  [UnityEngine.SerializeField]
  private float _liftWait;
  [UnityEngine.SerializeField]
  private float _throwWait;
  [UnityEngine.SerializeField]
  private float _postThrowWait;
  [UnityEngine.SerializeField]
  private float _stunWait;
  [UnityEngine.SerializeField]
  private int _stunItemDist;
  [UnityEngine.SerializeField]
  private float _turnDirDot;
  [UnityEngine.SerializeField]
  private float _kickDirDot;
  [UnityEngine.SerializeField]
  private float _centerOffsetByDir;

  #region プロパティ
  public int baseFirePower { get { return _baseFirePower; } }
  public int maxFirePower { get { return _maxFirePower; } }
  public int baseBombMax { get { return _baseBombMax; } }
  public int maxBombMax { get { return _maxBombMax; } }
  public int maxSpecialBombMax { get { return _maxSpecialBombMax; } }
  public float baseSpeed { get { return _baseSpeed; } }
  public float addSpeed { get { return _addSpeed; } }
  public int baseSpeedLv { get { return _baseSpeedLv; } }
  public int maxSpeedLv { get { return _maxSpeedLv; } }
  public float waitTimeToSpIdle { get { return _waitTimeToSpIdle; } }
  public float waitTimeIntervalSpIdle { get { return _waitTimeIntervalSpIdle; } }
  public float leapDeadIV { get { return _leapDeadIV; } }
  public float leapDeadAngle { get { return _leapDeadAngle; } }
  public UnityEngine.Vector3 leapDeadG { get { return _leapDeadG; } }
  public float dyingTime { get { return _dyingTime; } }
  public float respawnInvincibleTime { get { return _respawnInvincibleTime; } }
  public float moveSlantDot { get { return _moveSlantDot; } }
  public float moveNoSlideHalf { get { return _moveNoSlideHalf; } }
  public float moveCornerChamfer { get { return _moveCornerChamfer; } }
  public float punchWait { get { return _punchWait; } }
  public float postPunchWait { get { return _postPunchWait; } }
  public float liftWait { get { return _liftWait; } }
  public float throwWait { get { return _throwWait; } }
  public float postThrowWait { get { return _postThrowWait; } }
  public float stunWait { get { return _stunWait; } }
  public int stunItemDist { get { return _stunItemDist; } }
  public float turnDirDot { get { return _turnDirDot; } }
  public float kickDirDot { get { return _kickDirDot; } }
  public float centerOffsetByDir { get { return _centerOffsetByDir; } }
  #endregion
  /// <summary>
  /// クローン実装.
  /// </summary>
  public override PlayerDefData clone() {
    PlayerDefData ret = ScriptableObject.CreateInstance<PlayerDefData>();
    ret._baseFirePower = _baseFirePower; 
    ret._maxFirePower = _maxFirePower; 
    ret._baseBombMax = _baseBombMax; 
    ret._maxBombMax = _maxBombMax; 
    ret._maxSpecialBombMax = _maxSpecialBombMax; 
    ret._baseSpeed = _baseSpeed; 
    ret._addSpeed = _addSpeed; 
    ret._baseSpeedLv = _baseSpeedLv; 
    ret._maxSpeedLv = _maxSpeedLv; 
    ret._waitTimeToSpIdle = _waitTimeToSpIdle; 
    ret._waitTimeIntervalSpIdle = _waitTimeIntervalSpIdle; 
    ret._leapDeadIV = _leapDeadIV; 
    ret._leapDeadAngle = _leapDeadAngle; 
    ret._leapDeadG = _leapDeadG; 
    ret._dyingTime = _dyingTime; 
    ret._respawnInvincibleTime = _respawnInvincibleTime; 
    ret._moveSlantDot = _moveSlantDot; 
    ret._moveNoSlideHalf = _moveNoSlideHalf; 
    ret._moveCornerChamfer = _moveCornerChamfer;
    ret._punchWait = _punchWait;
    ret._postPunchWait = _postPunchWait;
    ret._liftWait = _liftWait;
    ret._throwWait = _throwWait;
    ret._postThrowWait = _postThrowWait;
    ret._stunWait = _stunWait;
    ret._stunItemDist = _stunItemDist;
    ret._turnDirDot = _turnDirDot;
    ret._kickDirDot = _kickDirDot;
    ret._centerOffsetByDir = _centerOffsetByDir;
    return ret;
  }
}
