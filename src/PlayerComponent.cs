/*
 * Unit component that exposes an array of effect settings, which Unity serializes from its private
 * field.
 */
using UnityEngine;

public class PlayerComponent : AbstractUnitComponent
{
	[SerializeField]
	private EffectInfo[] _effectInfos;
	public EffectInfo[] effectInfos{ get{ return _effectInfos; } }
}
