/*
 * Draws a second "attach" model above a gimmick block and keeps it in step with the block.
 * Subclasses call createModel, which either registers a shape with a shared batching renderer or
 * instantiates an attach prefab and picks up its Animator. init derives a vertical offset from the
 * height of the first shape data entry, and setTranslation moves whichever form exists to the
 * block position plus that offset, then refreshes upperIndex. undispBlock hides the model by
 * scaling the batch shape to zero or deactivating the instance, and destroy releases both forms.
 * pause and resume only touch the animator while the gimmick is active.
 */
using UnityEngine;

/// <summary>
/// アタッチモデルを持ったギミックのアブストラクトクラス.
/// </summary>
public abstract class AbstractAttachGimmick : AbstractGimmick
{
	#region variables.
	/// <summary>
	/// Instance created only on the non-batched path of createModel; it stays null when batching is
	/// used or the prefab is missing.
	/// </summary>
	GameObject _attachModel = null;
	protected GameObject attachModel { get { return _attachModel; } }
	IHandle _attatchShapeHandle = null;
	MeshBatchingRenderer _attatchBatchingRenderer = null;
	Animator _animator = null;
	protected Animator animator { get { return _animator; } }
	/// <summary>
	/// Grid cell just above the highest block in the gimmick's column, recomputed on every
	/// setTranslation.
	/// </summary>
	IntVector3 _upperIndex = IntVector3.ZERO;
	protected IntVector3 upperIndex { get { return _upperIndex; } set { _upperIndex = value; } }
	/// <summary>
	/// Stays zero when init returns early, so the attach model then sits exactly at the block
	/// position.
	/// </summary>
	Vector3 _attatchOffset = Vector3.zero; // アタッチオフセット.
	#endregion // variables.

	#region public functions.
	public override void init(Block.BlockInfo info, Bit32 blockProperty, Block.EFFECT_TYPE effectType, IntVector3 index, Block.Controllers controllers)
	{
		base.init(info, blockProperty, effectType, index, controllers);

		BlockController.ResourceInfo resourceInfo = _blockCtrl.getResourceInfo(resourceType);
		BlockShapeData.BoolArray2D[] shapeDatas = resourceInfo.shapeDatas;
		if (shapeDatas == null ||
			ArrayExtension.isValidIndex(shapeDatas, 0) == false)
		{
			return;
		}

		BlockShapeData.BoolArray2D sourceData = shapeDatas[0];
		if (sourceData == null)
		{
			return;
		}

		// A Y-only index whose height equals the shape data length, converted to a world offset;
		// for example a length of 2 gives index (0, 2, 0).
		IntVector3 attatchOffsetIdx = IntVector3.AXIS_Y * sourceData.length;
		_attatchOffset = MapUtility.indexToPos(attatchOffsetIdx);
	}

	public override void destroy()
	{
		base.destroy();

		if (_attachModel != null)
		{
			// Nulled after destruction so a second destroy call skips it.
			GameObject.Destroy(_attachModel); _attachModel = null;
		}

		// The handle is checked before removal because createModel can leave it unset or invalid.
		if (_attatchBatchingRenderer != null && _attatchBatchingRenderer.isValidHandle(_attatchShapeHandle))
		{
			_attatchBatchingRenderer.removeShape(_attatchShapeHandle);
		}

		_attatchBatchingRenderer = null;
		_attatchShapeHandle = null;
	}

	public override void pause()
	{
		// An inactive gimmick is left untouched: neither base.pause nor the animator change runs.
		if (!isActive)
		{
			return;
		}
		base.pause();

		if (_animator != null)
		{
			// Resume sets the speed back to 1, not to whatever speed was in use before pausing.
			_animator.speed = 0;
		}
	}

	public override void resume()
	{
		if (!isActive)
		{
			return;
		}
		base.resume();

		if (_animator != null)
		{
			_animator.speed = 1;
		}
	}

	public override void undispBlock()
	{
		base.undispBlock();

		// バッチ内にいる場合は、表示をしない.
		if (_attatchBatchingRenderer != null && _attatchBatchingRenderer.isValidHandle(_attatchShapeHandle))
		{
			Vector3 translate = _position + _attatchOffset;
			// Zero scale hides the shape but keeps its handle, so the next setTranslation, which
			// uses scale one, shows it again.
			_attatchBatchingRenderer.setTRS(_attatchShapeHandle, translate, _rotation, Vector3.zero);
		}

		if (_attachModel != null)
		{
			_attachModel.SetActive(false);
		}
	}
	#endregion // public functions.

	#region protected functions.
	/// <summary>
	/// モデルの生成.
	/// </summary>
	protected void createModel(Vector3 position)
	{
		// Only one of the two rendering paths is set up per gimmick.
		if (enableAttatchBatchingRendering)
		{
			_attatchBatchingRenderer = _blockCtrl.getAttatchBatchingRenderer(resourceType);
			if (_attatchBatchingRenderer == null)
			{
				return;
			}

			_attatchShapeHandle = _attatchBatchingRenderer.addShape();
			if (_attatchBatchingRenderer.isValidHandle(_attatchShapeHandle))
			{
				// The position is used as given; unlike setTranslation, no attach offset is added
				// here.
				_attatchBatchingRenderer.setTRS(_attatchShapeHandle, position, _rotation, Vector3.one);
			}
		}
		else
		{
			BlockController.ResourceInfo resourceInfo = _blockCtrl.getResourceInfo(resourceType);
			GameObject attachPrefab = resourceInfo.attachPrefab;
			if (attachPrefab == null)
			{
				return;
			}

			_attachModel = GameObject.Instantiate<GameObject>(attachPrefab);
			if (_attachModel == null)
			{
				return;
			}

			_attachModel.transform.parent = _blockCtrl.blocksRoot;
			_attachModel.transform.position = position;

			// May stay null if the prefab has no Animator; pause and resume check for that.
			_animator = _attachModel.GetComponentInChildren<Animator>();
		}
	}

	protected override bool setTranslation(Vector3 nextPosition)
	{
		// The base result is ignored, and this override always returns true.
		base.setTranslation(nextPosition);

		Vector3 attachPos = nextPosition + _attatchOffset;

		// BatchingRendererを利用していない場合.
		if (_attachModel != null)
		{
			_attachModel.transform.position = attachPos;
		}

		// BatchingRendererを利用している場合.
		if (_attatchBatchingRenderer != null && _attatchBatchingRenderer.isValidHandle(_attatchShapeHandle))
		{
			_attatchBatchingRenderer.setTRS(_attatchShapeHandle, attachPos, _rotation, Vector3.one);
		}

		_upperIndex = index;
		// Uses index as it stands after base.setTranslation; the +1 places upperIndex on the cell
		// above the column top.
		_upperIndex.y = getTopHeihtIdxY(index.x, index.z) + 1;

		return true;
	}
	#endregion // protected functions.
}
