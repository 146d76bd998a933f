/*
 * A vertical shaft block whose children are stacked one, two and three cells above its index, with
 * only the first used while retracted. init sets direction to two cells straight down before
 * base.init and places the block at its cell position. createChildren starts with just the upper
 * child. changeChildIndex fills the two higher cells when isExtend is set and clears them
 * otherwise. Unlike the horizontal variant, the offsets do not depend on direction.
 */
using UnityEngine;

public class ShaftBlockVertical : AbstractShaftBlock
{
    private static readonly IntVector3[] CHILD_INDEX = new IntVector3[]
	{
		new IntVector3(0, 1, 0),
		new IntVector3(0, 2, 0),
		new IntVector3(0, 3, 0)
	};

    private const int UPPER_INDEX = 0;

    private const int EXTEND_LOWER_INDEX = 1;

    private const int EXTEND_UPPER_INDEX = 2;

    public override GimmickTypedef.TYPE gimmickType
    {
        get
        {
            return GimmickTypedef.TYPE.SHAFT_BLOCK_VERTICAL;
        }
    }

    public override void init(Block.BlockInfo info, Bit32 blockProperty, Block.EFFECT_TYPE effectType, IntVector3 index, Block.Controllers controllers)
    {
        // Gives (0, -2, 0), assigned before base.init runs.
        this.direction = -IntVector3.AXIS_Y * 2;
        base.init(info, blockProperty, effectType, index, controllers);
        Vector3 pos = index.indexToPos();
        this.setTranslation(pos);
    }

    protected override IntVector3[] createChildren(Block.BlockInfo info)
    {
        var childIndex = ShaftBlockVertical.CHILD_INDEX;
        IntVector3[] array = new IntVector3[]
        {
            childIndex[0],
            Block.INVALID_CHILD,
            Block.INVALID_CHILD
        };
        return array;
    }

    protected override void changeChildIndex()
    {
        base.changeChildIndex();
        var array = new IntVector3[this.childCount];
        var childIndex = ShaftBlockVertical.CHILD_INDEX;
        if (childIndex != null && childIndex.isValidIndex(0))
        {
            if (array != null && array.isValidIndex(0))
            {
                // When extended, the slots take the cells two and three above; when retracted,
                // they hold Block.INVALID_CHILD.
                array[0] = childIndex[0];
                if (!this.isExtend)
                {
                    array[1] = Block.INVALID_CHILD;
                    array[2] = Block.INVALID_CHILD;
                }
                else
                {
                    array[1] = childIndex[1];
                    array[2] = childIndex[2];
                }
                this.putChildIndex(array);
            }
        }
    }
}
