/*
 * Steers the NPC's revenge cart at random along its current route. After a random interval, or as
 * soon as the route changes, it picks a direction along that route's axis, possibly zero. The cart
 * is then pushed that way on every tick. Top and bottom routes move horizontally, and left and
 * right routes move vertically.
 */
using UnityEngine;

public class NPCProcessRandomMoveRevengeCart : AbstractNPCProcess
{
    private static readonly Vector3[] VECTORS_VERTICAL = new Vector3[]
    {
        Vector3.zero,
        Vector3.forward,
        Vector3.back,
    };
    private static readonly Vector3[] VECTORS_HORIZONTAL = new Vector3[]
    {
        Vector3.zero,
        Vector3.left,
        Vector3.right,
    };

    /// <summary>
    /// Countdown to the next random choice, redrawn within the rethinking range on each choice.
    /// </summary>
    private float _tmpTimer = 0f;
    private float _rethinkingTimeMin = 0.5f;
    private float _rethinkingTimeMax = 1.5f;

    private RevengeCartController.ROUTE_TYPE _prevRouteType = RevengeCartController.ROUTE_TYPE.MAX;
    private Vector3 _tmpVec = Vector3.zero;

    public NPCProcessRandomMoveRevengeCart(
        float rethinkingTimeMin,
        float rethinkingTimeMax,
        INPCCondition condition,
        AbstractNPCProcess[] childProcesses = null)
        : base(condition, childProcesses)
    {
        _rethinkingTimeMin = rethinkingTimeMin;
        _rethinkingTimeMax = rethinkingTimeMax;
    }

    protected override bool entryInternal(NPC npc)
    {
        if (npc == null ||
            npc.revengeCart == null)
        {
            return false;
        }

        _prevRouteType = npc.revengeCart.currentRoute;
        initRandomMove(_prevRouteType);

        return true;
    }

    protected override bool execInternal(NPC npc)
    {
        if (npc == null ||
            npc.revengeCart == null)
        {
            return false;
        }

        _tmpTimer -= SingletonBase<TimeAdapter>.getInstance().deltaTime;
        // A route change forces an immediate re-pick so that the direction follows the new route's
        // axis.
        if (_tmpTimer < 0f ||
            _prevRouteType != npc.revengeCart.currentRoute)
        {
            _prevRouteType = npc.revengeCart.currentRoute;
            initRandomMove(_prevRouteType);
        }

        npc.moveRevengeCart(_tmpVec);
        return true;
    }

    protected override void exitInternal(NPC npc)
    {
        _prevRouteType = RevengeCartController.ROUTE_TYPE.MAX;
    }

    private void initRandomMove(RevengeCartController.ROUTE_TYPE routeType)
    {
        _tmpTimer = SingletonBase<RandomManager>.getInstance().range(_rethinkingTimeMin, _rethinkingTimeMax);

        Vector3[] vecTable = getRandVecTable(routeType);
        if (vecTable == null)
        {
            // For a route type without a table, the previous direction is kept, though the timer
            // is still redrawn.
            return;
        }

        // Each table includes Vector3.zero, so a pick can leave the cart standing still until the
        // next choice.
        _tmpVec = vecTable[SingletonBase<RandomManager>.getInstance().range(0, vecTable.Length)];
    }

    private Vector3[] getRandVecTable(RevengeCartController.ROUTE_TYPE routeType)
    {
        switch (routeType)
        {
            case RevengeCartController.ROUTE_TYPE.TOP:
            case RevengeCartController.ROUTE_TYPE.BOTTOM:
                return VECTORS_HORIZONTAL;
            case RevengeCartController.ROUTE_TYPE.LEFT:
            case RevengeCartController.ROUTE_TYPE.RIGHT:
                return VECTORS_VERTICAL;
        }
        return null;
    }
}
