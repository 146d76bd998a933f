public static partial class EnemyDef
{
    public enum DIR : int
    {
        FORWARD = 0,
        LEFT,
        RIGHT,
        BACKWARD,
        MAX,
    }

    /// <summary>
    /// EXEC and IN_PROCESS are aliases of RUNNING, so all three compare equal.
    /// </summary>
    public enum PROCESS_STATUS : int
    {
        INVALID = 0,
        RUNNING,
        EXEC = RUNNING,
        IN_PROCESS = RUNNING,
        SUCCESS,
        FAILURE
    }

    /// <summary>
    /// LEFT is forward crossed with +Y and RIGHT is forward crossed with -Y; a null enemy, MAX or
    /// an unknown value gives ZERO.
    /// </summary>
    public static IntVector3 getVector(Enemy enemy, DIR dir)
    {
        if (enemy == null)
        {
            return IntVector3.ZERO;
        }

        switch (dir)
        {
            case DIR.FORWARD:  return enemy.forward;
            case DIR.LEFT:     return IntVector3.cross(enemy.forward, IntVector3.AXIS_Y);
            case DIR.RIGHT:    return IntVector3.cross(enemy.forward, -IntVector3.AXIS_Y);
            case DIR.BACKWARD: return -enemy.forward;
            default:           return IntVector3.ZERO;
        }
    }
}
