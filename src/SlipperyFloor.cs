/// <summary>
/// An attached floor marker that sits on top of a column. init moves upperIndex to one above the
/// top height index at the block's x and z, and builds the model there. Units may jump off it in
/// every direction, it has no target cell, and its effect hooks report COMPLETE at once.
/// </summary>
public class SlipperyFloor : AbstractAttachGimmick
{
	public override GimmickTypedef.TYPE gimmickType
	{
		get
		{
			return GimmickTypedef.TYPE.SLIPPERY_FLOOR;
		}
	}

	public override IntVector3 targetIndex
	{
		get
		{
			return MapDef.INVALID_INDEX;
		}
	}

	public override void init(Block.BlockInfo info, Bit32 blockProperty, Block.EFFECT_TYPE effectType, IntVector3 index, Block.Controllers controllers)
	{
		base.init(info, blockProperty, effectType, index, controllers);
		IntVector3 intVector = index;
		intVector.y = this.getTopHeihtIdxY(index.x, index.z) + 1;
		this.upperIndex = intVector;
		var pos = this.upperIndex.indexToPos();
		this.createModel(pos);
	}

	public override void onStartEffect()
	{
	}

	public override AbstractGimmick.EFFECT_STATUS onUpdateEffect(Bit32 currentEffectTaget)
	{
		return AbstractGimmick.EFFECT_STATUS.COMPLETE;
	}

	public override void onEndEffect()
	{
	}

	public override bool enableJumpingOff(MapDef.DIR dir)
	{
		return true;
	}
}
