/// <summary>
/// A switch that starts a linked group effect, then holds its own effect until an activation
/// interval has passed. onLinked stores the group runner. entryEffect plays the step-on sound
/// unless isPushStart is set, reloads the interval from the gimmick definitions, and starts the
/// group from this switch when a runner exists and is not already running. executeEffect returns to
/// idle without a runner and defers to the base when isPushStart is set. Otherwise it counts the
/// interval down, updates a group run from this switch and waits while it runs, then calls the base
/// effect once the interval drops below zero. exitEffect fires the animator trigger, clears
/// isPushStart and plays the switch-off sound.
/// </summary>
public class ShaftSwitch : AbstractSwitch, AbstractGimmickLinkGroup.ILinkBaseGimmick
{
	private struct SE
	{
		public const string STEP_ON_SWITCH = "SE_btl_swt_00";

		public const string SWITCH_OFF = "SE_btl_swt_02";
	}
	public override GimmickTypedef.TYPE gimmickType
	{
		get
		{
			return GimmickTypedef.TYPE.SHAFT_SWITCH;
		}
	}

	private float _activateInterval;
	private AbstractGimmickLinkGroup.LinkGroupRunner _groupRunner;

	private int _seId = SoundManager.INVALID_ID;

	public override void init(Block.BlockInfo info, Bit32 blockProperty, Block.EFFECT_TYPE effectType, IntVector3 index, Block.Controllers controllers)
	{
		base.init(info, blockProperty, effectType, index, controllers);
		var pos = this.upperIndex.indexToPos();
		this.createModel(pos);
		Bit32 checkTarget = new Bit32(new int[]
		{
			1,
			3,
			2,
			0
		});
		this.setCheckTarget(checkTarget);
	}

	public override void update()
	{
		base.update();
		if (!this.updateSoundSourcePos(this._seId))
		{
			this._seId = SoundManager.INVALID_ID;
		}
	}

	public override void onCreatedStage()
	{
		this.initSwitchState();
	}

	public void onLinked(AbstractGimmickLinkGroup.LinkGroupRunner groupRunner)
	{
		this._groupRunner = groupRunner;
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

	protected override FsmSystem.ACTION executeIdle(FsmSystem fsm)
	{
		base.executeIdle(fsm);
		return FsmSystem.ACTION.END;
	}

	protected override void entryEffect(FsmSystem fsm)
	{
		base.entryEffect(fsm);
		if (!this.isPushStart)
		{
			this.stopSe(this._seId);
			this._seId = this.playQuasi3DSe("SE_btl_swt_00");
		}
		DefineManager instance = SingletonBase<DefineManager>.getInstance();
		this._activateInterval = instance.gimmickDef.shaftActivateInterval;
		if (this._groupRunner == null)
		{
			return;
		}
		if (this._groupRunner.isRunning())
		{
			return;
		}
		this._groupRunner.runLinkEffect(this);
	}

	protected override FsmSystem.ACTION executeEffect(FsmSystem fsm)
	{
		if (this._groupRunner == null)
		{
			fsm.setState("idle");
			return FsmSystem.ACTION.END;
		}
		if (this.isPushStart)
		{
			base.executeEffect(fsm);
			return FsmSystem.ACTION.END;
		}
		this._activateInterval -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
		if (this._groupRunner.isRunFrom(this))
		{
			this._groupRunner.updateEffect();
			if (this._groupRunner.isRunning())
			{
				return FsmSystem.ACTION.END;
			}
		}
		if (this._activateInterval < 0f)
		{
			base.executeEffect(fsm);
		}
		return FsmSystem.ACTION.END;
	}

	protected override void exitEffect(FsmSystem fsm)
	{
		this.setAnimatorTrigger();
		this.resetIsPushStart();
		this.stopSe(this._seId);
		this._seId = this.playQuasi3DSe("SE_btl_swt_02");
	}
}
