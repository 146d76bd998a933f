/*
 * Bundles a player skill's animation clips, effect objects and sound-effect labels as a
 * ScriptableObject template. instantiate has the subclass build a fresh copy and gives it the
 * template's name; the content methods then reparent, stop and hide, or destroy that copy's
 * effects.
 */
using UnityEngine;

// プレイヤースキルで使うアニメーションや3Dオブジェクトなどをまとめています
public abstract class AbstractPlayerSkillAssets : ScriptableObject, ContentManager.IPlayerSkillAssets, ContentManager.IContent {
	private string[] _seLabels;
	private Player.Effects _effects = new Player.Effects(); 

	public abstract AnimationClip startClip { get; }
	public abstract AnimationClip loopClip { get; }
	public abstract AnimationClip endClip { get; }
	public abstract AnimationClip oneShotClip { get; }

	public string playerSkillAssetsKey
	{
		get
		{
			return name;
		}
	}
	
	public Player.Effects effects
	{
		get
		{
			return _effects;
		}
	}
	
	public AbstractPlayerSkillAssets instantiate()
	{
		AbstractPlayerSkillAssets instance = instantiateInternal();
		if (instance == null)
		{
			return null;
		}
		// Copying the name keeps the copy's playerSkillAssetsKey equal to the template's.
		instance.name = name;		
		return instance;
	}


	public virtual void setContentParent(Transform parent)
	{
    _effects.setParentAll(parent);
  }
	
  public virtual void resetContent()
	{
    _effects.stopAll();
    _effects.setActiveAll(false);
	}
  
  public virtual void destroyContent()
	{
    _effects.destroy();
		_seLabels = null;
  }

	protected abstract AbstractPlayerSkillAssets instantiateInternal();
	protected void setSeLabelsInternal(string[] labels)
	{
		_seLabels = labels;
	}
	protected string getSeLabelInternal(int index)
	{
		// Null when labels were never set, were cleared by destroyContent, or the index is out of
		// range.
		if (_seLabels == null || !_seLabels.isValidIndex(index))
		{
			return null;
		}
		return _seLabels[index];
	}
}
