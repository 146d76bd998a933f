/// <summary>
/// Draws a fresh value from RandomManager, capped at 1.0, on each call and passes when that value
/// is at most _percent.
/// </summary>
public class EnemyConditionRandom : IEnemyCondition
{
    private float _percent;

    public EnemyConditionRandom(float percent)
    {
        _percent = percent;
    }

    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        float value = SingletonBase<RandomManager>.getInstance().range(-1.401298E-45f, 1.0f);
        return (value <= _percent);
    }
}
