/*
 * A slope block facing _dir that answers the map's movement queries: which directions units, fire
 * and objects may enter or leave by, where the next slope lies, and how high a unit stands at a
 * given position. Its reference cell is getCenterIdx, one above index. Movement runs only along
 * the slope's axis. Entering against _dir needs a height difference of one, and leaving along _dir
 * needs a ridable block ahead at the same height or one higher.
 */
using UnityEngine;

public class Slope : AbstractGimmick
{
	/// <summary>
	/// Indexed first by the slope's direction, then by the search direction, giving where a
	/// matching slope's index would be. In row k, column k rises two cells, the opposite column
	/// falls two, and the two side columns stay level.
	/// </summary>
	private static readonly IntVector3[][] SEARCH_SLOPE_OFFSET_TBL = new IntVector3[][]
	{
		new IntVector3[]
		{
			new IntVector3(0, 2, 1),
			new IntVector3(1, 0, 0),
			new IntVector3(0, -2, -1),
			new IntVector3(-1, 0, 0)
		},
		new IntVector3[]
		{
			new IntVector3(0, 0, 1),
			new IntVector3(1, 2, 0),
			new IntVector3(0, 0, -1),
			new IntVector3(-1, -2, 0)
		},
		new IntVector3[]
		{
			new IntVector3(0, -2, 1),
			new IntVector3(1, 0, 0),
			new IntVector3(0, 2, -1),
			new IntVector3(-1, 0, 0)
		},
		new IntVector3[]
		{
			new IntVector3(0, 0, 1),
			new IntVector3(1, -2, 0),
			new IntVector3(0, 0, -1),
			new IntVector3(-1, 2, 0)
		}
	};

	private const float HEIGHT_CALC_RANGE = 0.98f;

	private MapDef.DIR _dir;

	public override GimmickTypedef.TYPE gimmickType
	{
		get
		{
			return GimmickTypedef.TYPE.SLOPE;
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
		this._dir = info.blockData.direction;
		base.init(info, blockProperty, effectType, index, controllers);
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

	public override IntVector3 getImpersonateIdx(IntVector3 unitIndex)
	{
		return this.getCenterIdx();
	}

	public override int getImpersonatePassOverFireY(int passOverFireX, int passOverFireZ, MapDef.DIR dir)
	{
		IntVector3 centerIdx = this.getCenterIdx();
		// Fire passing in the slope's own direction is reported one cell higher.
		if (this._dir == dir)
		{
			centerIdx.y++;
		}
		return centerIdx.y;
	}

	public override bool ridableUnit(MapDef.DIR dir)
	{
		// Sideways directions are never ridable; along the axis the base rule still applies.
		return (this._dir == dir || this._dir == dir.getInv()) && base.ridableUnit(dir);
	}

	public override bool enableEntryUnit(MapDef.DIR dir, int relativeHeight)
	{
		// Entering from _dir is allowed at any height, while entering from the opposite direction
		// needs relativeHeight of exactly 1.
		return this._dir == dir || (this._dir.getInv() == dir && relativeHeight == 1);
	}

	public override bool enableEntryFire(MapDef.DIR dir, int firePosY)
	{
		return this._dir == dir || (this._dir.getInv() == dir && firePosY - this.getCenterIdx().y == 1);
	}

	public override bool enableExitUnit(MapDef.DIR dir)
	{
		// Leaving against _dir is always allowed. Leaving along _dir needs a ridable block at the
		// neighbour cell or the cell above it, which is what a.y values of 0 and 1 check.
		if (this._dir == dir.getInv())
		{
			return true;
		}
		if (!this.ridableUnit(dir))
		{
			return false;
		}
		IntVector3 a = IntVector3.ZERO;
		while (a.y < 2)
		{
			if (this.isExistsRidableBlock(this.index + dir.getVector() + a, dir))
			{
				return true;
			}
			a.y++;
		}
		return false;
	}

	public override bool isExistsNext(ref IntVector3 nextIndex, MapDef.DIR dir)
	{
		int slopeDir = (int)this._dir;
		int searchDir = (int)dir;
		// Direction values outside the table give no next slope.
		if (slopeDir < 0 || Slope.SEARCH_SLOPE_OFFSET_TBL.Length <= slopeDir)
		{
			return false;
		}
		IntVector3[] searchOffsets = Slope.SEARCH_SLOPE_OFFSET_TBL[slopeDir];
		if (searchDir < 0 || searchOffsets.Length <= searchDir)
		{
			return false;
		}
		Slope slope;
		IntVector3 idx = this.index + searchOffsets[searchDir];
		// Only a slope with the same direction counts. In that case nextIndex is set to its center
		// cell; otherwise nextIndex is left unchanged.
		if (this.isExistsEnableEntrySlope(idx, out slope))
		{
			nextIndex = slope.getCenterIdx();
			return true;
		}
		return false;
	}

	public override float getUnitOnPosY(Vector3 pos)
	{
		var centerIdx = this.getCenterIdx();
		Vector3 centerPos = centerIdx.indexToPos();
		var dirVec = this._dir.getVector();
		Vector3 forward = new Vector3((float)dirVec.x, (float)dirVec.y, (float)dirVec.z);
		Vector3 offset = pos - centerPos;
		offset.y = 0f;
		// The normalized offset dotted with forward, times the offset's length, is the offset's
		// component along forward, and a zero offset gives the center height. With a unit forward
		// vector, a point 0.5 ahead of the center gives centerPos.y + 0.49, and a point 0.5 behind
		// gives 0.49 less.
		float forwardRate = Vector3.Dot(offset.normalized, forward);
		return centerPos.y + forwardRate * offset.magnitude * 0.98f;
	}

	public override bool enableEntryObj(MapDef.DIR dir)
	{
		// Objects can enter only while moving in _dir; exiting follows the unit rules.
		return this._dir == dir;
	}

	public override bool enableExitObj(MapDef.DIR dir)
	{
		return this.enableExitUnit(dir);
	}

	public override MapDef.DIR getObjBouncePriorityDir()
	{
		return this._dir.getInv();
	}

	private IntVector3 getCenterIdx()
	{
		IntVector3 result = this.index;
		result.y++;
		return result;
	}

	private bool isExistsEnableEntrySlope(IntVector3 idx, out Slope findSlope)
	{
		var mapElement = this.getMapElement(idx);
		if (mapElement != null && mapElement.isExistBlock)
		{
			var slope = mapElement.block as Slope;
			if (slope != null && slope.gimmickType == GimmickTypedef.TYPE.SLOPE)
			{
				if (this._dir == slope._dir)
				{
					findSlope = slope;
					return true;
				}
			}
		}
		findSlope = null;
		return false;
	}

	private bool isExistsRidableBlock(IntVector3 idx, MapDef.DIR dir)
	{
		var mapElement = this.getMapElement(idx);
		bool result;
		// A missing map element or an empty cell counts as not ridable.
		if (mapElement == null || !mapElement.isExistBlock)
		{
			result = false;
		}
		else
		{
			var block = mapElement.block;
			result = block.ridableUnit(dir);
		}
		return result;
	}
}
