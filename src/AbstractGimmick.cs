/*
 * Base for gimmick blocks: subclasses report their gimmick type and target cell and implement
 * start, update and end hooks for an effect, with the update telling the caller whether to stop or
 * keep going.
 */
using UnityEngine;

/// <summary>
/// ギミックのアブストラクトクラス.
/// </summary>
public abstract class AbstractGimmick : Block
{
	#region define.
	public enum TARGET_TYPE
	{
		PLAYER,
		ESCORT_TARGET,
		ENEMY,
		BOMB,
		BLOCK,
	};

	public enum EFFECT_STATUS
	{
		COMPLETE,
		CONTINUE,
	};
	#endregion // define.

	#region variables.
	protected Bit32 _targetType = new Bit32();
	public Bit32 targetType { get { return _targetType; } }
	public abstract GimmickTypedef.TYPE gimmickType { get; }

	public abstract void onStartEffect();
	/// <summary>
	/// Returns COMPLETE or CONTINUE for the target bits passed in.
	/// </summary>
	public abstract EFFECT_STATUS onUpdateEffect(Bit32 currentEffectTaget);
	public abstract void onEndEffect();
	public abstract IntVector3 targetIndex { get; }
	#endregion // variables.
}
