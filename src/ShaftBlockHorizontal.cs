/*
 * A shaft block that extends sideways. Besides its base cell it owns up to three child cells,
 * given as offsets from its index. One child always sits one cell above; when extended, two more
 * take the cell beside the base and the cell above that, on the side chosen by direction.
 * createChildren fills only the upper slot, and changeChildIndex refills the slots for the current
 * moveDirection and isExtend. isFallUnderBlock adds a check under each child to the base rule.
 */
using UnityEngine;

public class ShaftBlockHorizontal : AbstractShaftBlock
{
    /// <summary>
    /// The row index is the direction value. Each row holds the upper cell, then the lower and
    /// upper extension cells one step along +z, +x, -z or -x respectively.
    /// </summary>
    private static readonly IntVector3[][] CHILD_INDEX = new IntVector3[][]
	{
		new IntVector3[]
		{
			new IntVector3(0, 1, 0),
			new IntVector3(0, 0, 1),
			new IntVector3(0, 1, 1)
		},
		new IntVector3[]
		{
			new IntVector3(0, 1, 0),
			new IntVector3(1, 0, 0),
			new IntVector3(1, 1, 0)
		},
		new IntVector3[]
		{
			new IntVector3(0, 1, 0),
			new IntVector3(0, 0, -1),
			new IntVector3(0, 1, -1)
		},
		new IntVector3[]
		{
			new IntVector3(0, 1, 0),
			new IntVector3(-1, 0, 0),
			new IntVector3(-1, 1, 0)
		}
	};

    /// <summary>
    /// Slot positions used both in each CHILD_INDEX row and in the child array.
    /// </summary>
    private const int UPPER_INDEX = 0;

    private const int EXTEND_LOWER_INDEX = 1;

    private const int EXTEND_UPPER_INDEX = 2;

    public override GimmickTypedef.TYPE gimmickType
    {
        get
        {
            return GimmickTypedef.TYPE.SHAFT_BLOCK_HORIZONTAL;
        }
    }

    public override void init(Block.BlockInfo info, Bit32 blockProperty, Block.EFFECT_TYPE effectType, IntVector3 index, Block.Controllers controllers)
    {
        // The direction vector is assigned before base.init runs.
        this.direction = info.blockData.direction.getVector();
        base.init(info, blockProperty, effectType, index, controllers);
        Vector3 pos = index.indexToPos();
        this.setTranslation(pos);
    }

    protected override bool isFallUnderBlock()
    {
        if (!base.isFallUnderBlock())
        {
            return false;
        }
        // Falling also requires every cell below a child to be in the map, and either free of
        // blocks, occupied by this block, or held by a block already requested to fall.
        for (int i = 0; i < this.childCount; i++)
        {
            IntVector3 a = this.getChild(i) - IntVector3.AXIS_Y;
            Map.MapElement mapElement = this.getMapElement(a + this.index);
            if (mapElement == null)
            {
                return false;
            }
            if (mapElement.isExistBlock)
            {
                Block block = mapElement.block;
                if (block != this)
                {
                    if (!block.fallRequestFlg)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    protected override IntVector3[] createChildren(Block.BlockInfo info)
    {
        int num = (int)info.blockData.direction;
        // A direction value outside the table gives no children.
        if (num < 0 || ShaftBlockHorizontal.CHILD_INDEX.Length <= num)
        {
            return new IntVector3[0];
        }
        var array = ShaftBlockHorizontal.CHILD_INDEX[num];
        // The block starts retracted, so only the upper slot is filled and both extension slots
        // hold Block.INVALID_CHILD.
        IntVector3[] array2 = new IntVector3[]
        {
            array[0],
            Block.INVALID_CHILD,
            Block.INVALID_CHILD
        };
        return array2;
    }

    protected override void changeChildIndex()
    {
        base.changeChildIndex();
        // Uses the current move direction rather than the authored one, so the extension side
        // follows the movement.
        MapDef.DIR dir = this.moveDirection.getDir();
        int num = (int)dir;
        if (ShaftBlockHorizontal.CHILD_INDEX.isValidIndex(num))
        {
            var array = ShaftBlockHorizontal.CHILD_INDEX[num];
            var array2 = new IntVector3[this.childCount];
            if (array != null && array.isValidIndex(0))
            {
                if (array2 != null && array2.isValidIndex(0))
                {
                    array2[0] = array[0];
                    // When retracted, both extension slots are cleared; when extended, they are
                    // copied from the row for the move direction.
                    if (!this.isExtend)
                    {
                        array2[1] = Block.INVALID_CHILD;
                        array2[2] = Block.INVALID_CHILD;
                    }
                    else
                    {
                        array2[1] = array[1];
                        array2[2] = array[2];
                    }
                    this.putChildIndex(array2);
                }
            }
        }
    }
}
