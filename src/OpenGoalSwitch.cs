/// <summary>
/// A switch that plays a step-on sound when its effect starts and adds no effect of its own. init
/// runs the base setup, sets the operation permission and check target from one-element Bit32
/// values of 0 and 1, and places the model 0.01 above the upper cell's position. entryEffect stops
/// any earlier sound and starts a new one unless isPushStart is set. update keeps that sound's
/// position current and clears _seId once updateSoundSourcePos returns false. The effect hooks are
/// empty and report COMPLETE immediately.
/// </summary>
public class OpenGoalSwitch : AbstractSwitch
{
    private struct SE
    {
        public const string STEP_ON_SWITCH = "SE_btl_swt_01";
    }

    public override GimmickTypedef.TYPE gimmickType
    {
        get
        {
            return GimmickTypedef.TYPE.OPEN_GOAL_SWITCH;
        }
    }

    private int _seId = SoundManager.INVALID_ID;

    public override void init(Block.BlockInfo info, Bit32 blockProperty, Block.EFFECT_TYPE effectType, IntVector3 index, Block.Controllers controllers)
    {
        base.init(info, blockProperty, effectType, index, controllers);
        this.setOperationPermission(new Bit32(new int[]
        {
            0
        }));
        this.setCheckTarget(new Bit32(new int[]
        {
            1
        }));
        var pos = this.upperIndex.indexToPos();
        pos.y += 0.01f;
        this.createModel(pos);
    }

    public override void update()
    {
        base.update();
        if (!this.updateSoundSourcePos(this._seId))
        {
            this._seId = SoundManager.INVALID_ID;
        }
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

    protected override void entryEffect(FsmSystem fsm)
    {
        base.entryEffect(fsm);
        if (!this.isPushStart)
        {
            this.stopSe(this._seId);
            this._seId = this.playQuasi3DSe("SE_btl_swt_01");
        }
    }
}
