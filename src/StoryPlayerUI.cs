/*
 * Shows one player's status panel. It holds three counters (fire, bomb, speed), each an animator
 * plus a number; on/off indicators for punch, glove, kick, full fire, penetration and elasticity;
 * and a character icon. init puts the counters back to the base values from DefineManager's player
 * definition and resets punch, glove and kick. Full fire, penetration and elasticity are left as
 * they are. StoryBattleUI drives every method by player index.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryPlayerUI : MonoBehaviour
{
	[SerializeField]
	private Animator _fire = null;

	[SerializeField]
	private Text _fireText = null;

	[SerializeField]
	private Animator _bomb = null;

	[SerializeField]
	private Text _bombText = null;

	[SerializeField]
	private Animator _speed = null;

	[SerializeField]
	private Text _speedText = null;

	[SerializeField]
	private Animator _punch = null;

	[SerializeField]
	private Animator _glove = null;

	[SerializeField]
	private Animator _kick = null;

	[SerializeField]
	private Animator _fullFire = null;

	[SerializeField]
	private Animator _penetration = null;

	[SerializeField]
	private Animator _elasticity = null;

	[SerializeField]
	private Image _characterIcon = null;

	public void init()
	{
		resetFireAnimation();
		resetBombAnimation();
		resetSpeedAnimation();
		resetPunchAnimation();
		resetGloveAnimation();
		resetKickAnimation();
	}

	/// <summary>
	/// Plays the counter's change animation and shows the new value supplied by the caller.
	/// </summary>
	public void startFireAnimation(int value)
	{
		UIUtility.startAnimation(_fire);
		_fireText.text = value.ToString();
	}

	public void resetFireAnimation()
	{
		// The base value comes from the shared player definition, so the counter reads e.g. the
		// starting fire power rather than zero after a reset.
		PlayerDefData data = SingletonBase<DefineManager>.getInstance().playerDef;
		UIUtility.resetAnimation(_fire);
		_fireText.text = data.baseFirePower.ToString();
	}

	public void startBombAnimation(int value)
	{
		UIUtility.startAnimation(_bomb);
		_bombText.text = value.ToString();
	}

	public void resetBombAnimation()
	{
		PlayerDefData data = SingletonBase<DefineManager>.getInstance().playerDef;
		UIUtility.resetAnimation(_bomb);
		_bombText.text = data.baseBombMax.ToString();
	}

	public void startSpeedAnimation(int value)
	{
		UIUtility.startAnimation(_speed);
		_speedText.text = value.ToString();
	}

	public void resetSpeedAnimation()
	{
		PlayerDefData data = SingletonBase<DefineManager>.getInstance().playerDef;
		UIUtility.resetAnimation(_speed);
		_speedText.text = data.baseSpeed.ToString();
	}

	/// <summary>
	/// The indicators are switched through UIUtility.setActive instead of playing a one-shot
	/// animation, so they stay on until set false or reset.
	/// </summary>
	public void setActivePunchAnimation(bool isActive)
	{
		UIUtility.setActive(_punch,isActive);
	}

	public void resetPunchAnimation()
	{
		UIUtility.resetAnimation(_punch);
	}

	public void setActiveGloveAnimation(bool isActive)
	{
		UIUtility.setActive(_glove,isActive);
	}

	public void resetGloveAnimation()
	{
		UIUtility.resetAnimation(_glove);
	}

	public void setActiveKickAnimation(bool isActive)
	{
		UIUtility.setActive(_kick,isActive);
	}

	public void resetKickAnimation()
	{
		UIUtility.resetAnimation(_kick);
	}

	public void setActiveFullFireAnimation(bool isActive)
	{
		UIUtility.setActive(_fullFire, isActive);
	}

	public void resetFullFireAnimation()
	{
		UIUtility.resetAnimation(_fullFire);
	}

	public void setActivePenetrationAnimation(bool isActive)
	{
		UIUtility.setActive(_penetration, isActive);
	}

	public void resetPenetrationAnimation()
	{
		UIUtility.resetAnimation(_penetration);
	}

	public void setActiveElasticityAnimation(bool isActive)
	{
		UIUtility.setActive(_elasticity, isActive);
	}

	public void resetElasticityAnimation()
	{
		UIUtility.resetAnimation(_elasticity);
	}

	public void setCharacterIcon(Sprite icon)
	{
		// A null icon or a missing image keeps the current sprite. SetNativeSize then resizes the
		// image to the new sprite's pixel dimensions.
		if(_characterIcon == null || icon == null)return;

		_characterIcon.sprite = icon;
		_characterIcon.SetNativeSize();
	}
}
