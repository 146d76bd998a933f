using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class PlayerSkillAttractAssets : AbstractPlayerSkillAssets {
  public enum EFF {  
    ATTRACT = 0, // 引き寄せ
    MAX,
  }

	public override AnimationClip startClip { get { return null; } }
	public override AnimationClip loopClip { get { return null; } }
	public override AnimationClip endClip { get { return null; } }
	public override AnimationClip oneShotClip { get { return _oneShotClip; } }
	
  [UnityEngine.SerializeField]
  private AnimationClip _oneShotClip;

  [UnityEngine.SerializeField]
  private GameObject _attractEff = null;
  
  public PlayerSkillAttractAssets()
  {
  }

  public override void destroyContent()
  {
    _oneShotClip = null;
		base.destroyContent();
  }
  
  protected override AbstractPlayerSkillAssets instantiateInternal()
	{
		PlayerSkillAttractAssets instance = ScriptableObject.CreateInstance<PlayerSkillAttractAssets>();
    instance._oneShotClip = this._oneShotClip;
    instance.effects.create(new GameObject[] {this._attractEff});
    instance.effects.setIsAutoSwitchActive((int)EFF.ATTRACT, true);
		return instance;
	}
}
