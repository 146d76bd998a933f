using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class PlayerSkillBombExplosionShotAssets : AbstractPlayerSkillAssets {
	public enum EFF {  
		MUZZLE_FLASH = 0, // 射撃時の光を出すときに使う
		MAX,
	}
	public enum SE {
		SHOT = 0,
		HIT,
		MAX,
	}
	public const int STRIKING_EFF_MAX = 8; // 命中時の光を出すときに使う

	public override AnimationClip startClip { get { return _startClip; } }
	public override AnimationClip loopClip { get { return _loopClip; } }
	public override AnimationClip endClip { get { return _endClip; } }
	public override AnimationClip oneShotClip { get { return null; } }
	public int strikingEffIndexStart { get { return _strikingEffIndexStart; } }
	public int strikingEffIndexEnd { get { return _strikingEffIndexEnd; } }
	
  [UnityEngine.SerializeField]
  private AnimationClip _startClip;
  [UnityEngine.SerializeField]
  private AnimationClip _loopClip;
  [UnityEngine.SerializeField]
  private AnimationClip _endClip;
  [UnityEngine.SerializeField]
  private GameObject _muzzleFlashEff;
  [UnityEngine.SerializeField]
  private GameObject _strikingEff;
	[UnityEngine.SerializeField]
	private float _playHitSeInterval;
	[UnityEngine.SerializeField]
	private string _shotSeLabel = string.Empty;
	[UnityEngine.SerializeField]
	private string _hitSeLabel = string.Empty;

	private int _strikingEffIndexStart;
	private int _strikingEffIndexEnd;
  
	public float playHitSeInterval { get { return _playHitSeInterval; } }
  public PlayerSkillBombExplosionShotAssets()
  {
  }

  public override void destroyContent()
  {
    _startClip = null;
    _loopClip = null;
    _endClip = null;
		base.destroyContent();
  }

	public string getSeLabel(SE se)
	{
		return getSeLabelInternal((int)se);
	}
  
  protected override AbstractPlayerSkillAssets instantiateInternal()
	{
		PlayerSkillBombExplosionShotAssets instance = ScriptableObject.CreateInstance<PlayerSkillBombExplosionShotAssets>();
    instance._startClip = this._startClip;
    instance._loopClip = this._loopClip;
    instance._endClip = this._endClip;

		// 生成する3Dモデルなどの数
		int effCount = (int)EFF.MAX + STRIKING_EFF_MAX;

		// 命中時エフェクトが使う添え字の範囲
		_strikingEffIndexStart = (int)EFF.MAX; 
		_strikingEffIndexEnd = _strikingEffIndexStart + STRIKING_EFF_MAX;
		// 生成対象の配列
		GameObject[] effs = new GameObject[effCount];
		// 射撃時に光らせる炎のビルボード
		effs[(int)EFF.MUZZLE_FLASH] = _muzzleFlashEff;
		// 命中時に光らせるビルボード
		for(int i = _strikingEffIndexStart; i < _strikingEffIndexEnd; ++i)
		{
			effs[i] = _strikingEff;			
		}
    instance.effects.create(effs);
    instance.effects.setIsAutoSwitchActive((int)EFF.MUZZLE_FLASH, true);
		// 命中時に光らせるビルボードもアクティブの自動切替を有効にする
		for(int i = _strikingEffIndexStart; i < _strikingEffIndexEnd; ++i)
		{
			instance.effects.setIsAutoSwitchActive(i, true);
		}
		instance._strikingEffIndexStart = this._strikingEffIndexStart;
		instance._strikingEffIndexEnd = this._strikingEffIndexEnd;
		instance.setSeLabelsInternal(new string[] {_shotSeLabel, _hitSeLabel});		
		return instance;
	}
}
