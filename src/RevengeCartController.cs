/*
 * Manages one revenge cart per player. init builds a cart for each player slot and registers
 * itself on the player controller. createRoutes computes four corner points of the map at one
 * height, and create then builds the carts across several calls until a real-time limit is
 * reached. Update, pause, resume, reset, goOut and command calls are passed on to the individual
 * carts. As a player action listener, it starts a dead player's cart at the death point, and when
 * an active cart's player hits another player with fire, it ends that cart and restarts that
 * player. goOutAll sets a flag that suppresses these events and camera targets until resetAll
 * clears it.
 */
using UnityEngine;

public class RevengeCartController : BattleCameraController.ITargets, Player.IActionListener
{
    /// <summary>
    /// The four route types form a cycle in this order; MAX is only a count, used to size the route
    /// array and to wrap getNextRoute.
    /// </summary>
    public enum ROUTE_TYPE
    {
        LEFT,
        TOP,
        RIGHT,
        BOTTOM,

        MAX
    }

    public struct RouteInfo
    {
        public Vector3 routePoint;
    }

    PlayerController _playerCtrl;

    RevengeCart[] _revengeCarts = null;

    Map _map = null;

    /// <summary>
    /// One corner point per route type, filled by createRoutes; until then each point is
    /// Vector3.zero.
    /// </summary>
    RouteInfo[] _routes = new RouteInfo[(int)ROUTE_TYPE.MAX];

    bool _isGoOut = false;

    /// <summary>
    /// Indexed by ROUTE_TYPE: LEFT is 90 degrees about Y, TOP 180, RIGHT 270 and BOTTOM 0.
    /// </summary>
    private static readonly Quaternion[] ROTATION_TABLE = new []
    {
        Quaternion.AngleAxis(90f, Vector3.up),
        Quaternion.AngleAxis(180f, Vector3.up),
        Quaternion.AngleAxis(270f, Vector3.up),
        Quaternion.AngleAxis(0f, Vector3.up),
    };

    /// <summary>
    /// Indexed by ROUTE_TYPE like ROTATION_TABLE: LEFT gives +X, TOP gives -Z, RIGHT gives -X and
    /// BOTTOM gives +Z.
    /// </summary>
    private static readonly IntVector3[] DIR_TABLE = new[]
    {
        IntVector3.AXIS_X,
        -IntVector3.AXIS_Z,
        -IntVector3.AXIS_X,
        IntVector3.AXIS_Z,
    };

    /// <summary>
    /// Counts the carts already built by create; the next create call resumes at this index, so
    /// carts are built in array order.
    /// </summary>
    int _createdRevengeCartCount = 0;

    public bool isCreated
    {
        get
        {
            // True before init (no array) or once every cart is built; for example, with 4 players
            // and 2 carts created it is false.
            return (_revengeCarts == null ||
                    (_revengeCarts.Length == _createdRevengeCartCount));
        }
    }

    public bool isGoOut
    {
        get { return _isGoOut; }
    }

    public RevengeCartController()
    {
    }

    public void init(Map map,
                     PlayerController playerCtrl,
                     BombController bombCtrl,
                     RevengeCart.IActionListener actionListener)
    {
        // Without a player controller, _revengeCarts and _map stay null, so the null guards in the
        // other methods make them return early.
        if (playerCtrl == null)
        {
            return;
        }

        _playerCtrl = playerCtrl;


        // One cart per player slot, so a cart's index is the player index that onDeadPlayer and
        // onHitFire use to look it up.
        _revengeCarts = new RevengeCart[playerCtrl.playerMax];

        for (int i = 0; i < playerCtrl.playerMax; ++i)
        {
            var revengeCart = new RevengeCart();
            revengeCart.init(map, this, bombCtrl, playerCtrl.getPlayer(i), i, actionListener);

            _revengeCarts[i] = revengeCart;
        }

        _map = map;
        // init replaces the array, so the count restarts and create has to build every cart again.
        _createdRevengeCartCount = 0;

        playerCtrl.revengeCartController = this;
    }

    public void createRoutes(int indexY)
    {
        if (_map == null)
        {
            return;
        }

        // Converts the index just past the map's far X and Z ends, at layer indexY, to a position.
        // Only its y is used as the route height, and the far corner is that position minus one on
        // each axis.
        Vector3 pos = MapUtility.indexToPos(new IntVector3(_map.mapLengthX, indexY, _map.mapLengthZ));
        float height = pos.y;
        Vector3 maxPoint = pos - Vector3.one;

        // LEFT is at the origin, TOP at the far Z edge, RIGHT at the far X and Z corner, and
        // BOTTOM at the far X edge, all at the same height.
        _routes[(int)ROUTE_TYPE.LEFT].routePoint = new Vector3(0, height, 0);
        _routes[(int)ROUTE_TYPE.TOP].routePoint = new Vector3(0, height, maxPoint.z);
        _routes[(int)ROUTE_TYPE.RIGHT].routePoint = new Vector3(maxPoint.x, height, maxPoint.z);
        _routes[(int)ROUTE_TYPE.BOTTOM].routePoint = new Vector3(maxPoint.x, height, 0);
    }

    public void create(RevengeCart.Info[] infos, Transform root, int indexY, float timeLimit)
    {
        if (_revengeCarts == null || infos == null)
        {
            return;
        }

        // Starts at the first cart not yet built, and stops when infos has no entry for the next
        // index.
        for (int i = _createdRevengeCartCount; i < _revengeCarts.Length; ++i)
        {
            if (i >= infos.Length)
            {
                break;
            }

            var revengeCart = _revengeCarts[i];

            if (revengeCart != null)
            {
                revengeCart.create(infos[i], root, indexY);

                ++_createdRevengeCartCount;

                // The time check comes after each build, so each call builds at least one non-null
                // cart even if timeLimit has already passed; the rest wait for later calls.
                if (Time.realtimeSinceStartup >= timeLimit)
                {
                    break;
                }
            }
        }
    }

    public void destroy()
    {
        if (_revengeCarts == null)
        {
            return;
        }

        for (int i = 0; i < _revengeCarts.Length; ++i)
        {
            var revengeCart = _revengeCarts[i];

            if (revengeCart == null)
            {
                continue;
            }

            revengeCart.destroy();
        }
    }

    public void resetAll()
    {
        if (_revengeCarts == null)
        {
            return;
        }

        // Clearing the flag turns death and fire handling and camera targeting back on.
        _isGoOut = false;
        for (int i = 0; i < _revengeCarts.Length; ++i)
        {
            var revengeCart = _revengeCarts[i];

            if (revengeCart == null)
            {
                continue;
            }

            revengeCart.reset();
        }
    }

    public void update()
    {
        if (_revengeCarts == null)
        {
            return;
        }

        for (int i = 0; i < _revengeCarts.Length; ++i)
        {
            var revengeCart = _revengeCarts[i];

            if (revengeCart == null)
            {
                continue;
            }

            // Inactive carts are not updated.
            if (!revengeCart.isActive)
            {
                continue;
            }

            revengeCart.update();
        }
    }

    public void pause()
    {
        if (_revengeCarts == null)
        {
            return;
        }

        for (int i = 0; i < _revengeCarts.Length; ++i)
        {
            var revengeCart = _revengeCarts[i];

            if (revengeCart == null)
            {
                continue;
            }

            revengeCart.pause();
        }
    }

    public void resume()
    {
        if (_revengeCarts == null)
        {
            return;
        }

        for (int i = 0; i < _revengeCarts.Length; ++i)
        {
            var revengeCart = _revengeCarts[i];

            if (revengeCart == null)
            {
                continue;
            }

            revengeCart.resume();
        }
    }

    public RevengeCart getRevengeCart(int revengeCartIndex)
    {
        // Returns null before init or for an index outside the array.
        if (_revengeCarts == null ||
            !_revengeCarts.isValidIndex(revengeCartIndex))
        {
            return null;
        }

        return _revengeCarts[revengeCartIndex];
    }

    public void goOutAll()
    {
        if (_revengeCarts == null)
        {
            return;
        }

        // The flag is set before the carts are sent out, so callbacks and camera targeting stop
        // reporting them at once.
        _isGoOut = true;
        for (int i = 0; i < _revengeCarts.Length; ++i)
        {
            var revengeCart = _revengeCarts[i];

            if (revengeCart == null)
            {
                continue;
            }

            revengeCart.goOut();
        }
    }

    // impl BattleCameraController.ITargets
    public int getCameraTargets(ref Vector3[] targets, int startIndex)
    {
        // Writes the positions of active carts into targets from startIndex on and returns how
        // many it wrote. If the array runs out, it stops; for example, a length-6 array with
        // startIndex 4 and three active carts gets two positions and returns 2.
        if (_isGoOut)
        {
            return 0;
        }

        int targetCount = 0;

        for (int i = 0; i < _revengeCarts.Length; ++i)
        {
            RevengeCart revengeCart = _revengeCarts[i];

            if (revengeCart == null)
            {
                continue;
            }

            if (!revengeCart.isActive)
            {
                continue;
            }

            int targetIndex = startIndex + targetCount;

            if (!targets.isValidIndex(targetIndex))
            {
                return targetCount;
            }

            targets[targetIndex] = revengeCart.pos;

            ++targetCount;

        }

        return targetCount;
    }

    public void command(int revengeCartIndex, RevengeCart.Cmd cmd)
    {
        // An invalid index or a missing cart drops the command without effect.
        if (_revengeCarts == null ||
            !_revengeCarts.isValidIndex(revengeCartIndex))
        {
            return;
        }

        RevengeCart revengeCart = _revengeCarts[revengeCartIndex];

        if (revengeCart == null)
        {
            return;
        }

        revengeCart.command(cmd);
    }

    public Vector3 getRoutePoint(ROUTE_TYPE routeType)
    {
        int routeTypeIndex = (int)routeType;
        // Indexes outside the table, such as MAX, give the origin.
        if (!_routes.isValidIndex(routeTypeIndex))
        {
            return Vector3.zero;
        }

        return _routes[routeTypeIndex].routePoint;
    }

    public Quaternion getRotation(ROUTE_TYPE routeType)
    {
        int routeTypeIndex = (int)routeType;
        // Indexes outside the table, such as MAX, give no rotation.
        if (!ROTATION_TABLE.isValidIndex(routeTypeIndex))
        {
            return Quaternion.identity;
        }

        return ROTATION_TABLE[routeTypeIndex];
    }

    public IntVector3 getDir(ROUTE_TYPE routeType)
    {
        int routeTypeIndex = (int)routeType;
        // Indexes outside the table, such as MAX, give a zero direction.
        if (!DIR_TABLE.isValidIndex(routeTypeIndex))
        {
            return IntVector3.ZERO;
        }

        return DIR_TABLE[routeTypeIndex];
    }

    public ROUTE_TYPE getNextRoute(ROUTE_TYPE routeType)
    {
        // Steps forward with wraparound; BOTTOM plus one is MAX, so it wraps to LEFT.
        routeType = (ROUTE_TYPE)((int)routeType + 1);

        if ((int)routeType >= (int)ROUTE_TYPE.MAX)
        {
            return ROUTE_TYPE.LEFT;
        }

        return routeType;
    }

    public ROUTE_TYPE getPrevRoute(ROUTE_TYPE routeType)
    {
        // Steps backward with wraparound; LEFT minus one is -1, so it wraps to BOTTOM.
        routeType = (ROUTE_TYPE)((int)routeType - 1);

        if ((int)routeType < 0)
        {
            return ROUTE_TYPE.BOTTOM;
        }

        return routeType;
    }

    // impl Player.IActionListener 
    public void onStartPlayer(int playerIndex)
    {
    }

    /// <summary>
    /// These listener callbacks are empty; only onHitFire and onDeadPlayer react to player events.
    /// </summary>
    public void onGetItem(int playerIndex, ItemTypedef.TYPE itemType, bool isPosi)
    {
    }

    public void onDropItem(int playerIndex, ItemTypedef.TYPE itemType)
    {
    }

    public void onPutBomb(int playerIndex)
    {
    }

    public void onPutSpecialBomb(int playerIndex)
    {
    }

    public void onFailedToInvokeSpecialSkill(int playerIndex)
    {
    }

    public void onKickBomb(int playerIndex)
    {
    }

    public void onPunchBomb(int playerIndex)
    {
    }

    public void onLiftBomb(int playerIndex)
    {
    }

    public void onThrowBomb(int playerIndex)
    {
    }

    public void onHitFire(int playerIndex, int fireInvokerIndex)
    {
        // playerIndex is the player who was hit and fireInvokerIndex the one whose fire hit them.
        // The hit only counts while the invoker's cart is active, that is, after onDeadPlayer
        // started it.
        if (_isGoOut)
        {
            return;
        }

        // 폭탄에 자해당한 경우 무시
        if (playerIndex == fireInvokerIndex)
        {
            return;
        }

        if (_revengeCarts == null)
        {
            return;
        }

        if (!_revengeCarts.isValidIndex(fireInvokerIndex))
        {
            return;
        }

        var revengeCart = _revengeCarts[fireInvokerIndex];
        if (revengeCart == null)
        {
            return;
        }

        if (!revengeCart.isActive)
        {
            return;
        }

        if (_playerCtrl == null)
        {
            return;
        }

        var owner = _playerCtrl.getPlayer(playerIndex);
        if (owner == null)
        {
            return;
        }

        var player = _playerCtrl.getPlayer(fireInvokerIndex);
        if (player == null)
        {
            return;
        }

        // The invoker is reset and its cart ended before start. start gets the hit player's idx
        // and the respawn invincibility time from the player definitions.
        player.reset(true, true, false, false);
        revengeCart.end();

        player.start(owner.idx,
                     MapDef.DIR.AXIS_Z_MINUS,
                     SingletonBase<DefineManager>.getInstance().playerDef.respawnInvincibleTime,
                     true);
        player.playVoice(Player.VOICE_TYPE.RESURRECTION_FROM_REVENGE_CART);
    }

    public void onPreDyingPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex)
    {
    }

    public void onDeadPlayer(int playerIndex, Player.COD cause, int killerIndex, IntVector3 deadPointIndex)
    {
        // Deaths after goOutAll start no cart.
        if (_isGoOut)
        {
            return;
        }

        if (_revengeCarts == null)
        {
            return;
        }

        if (!_revengeCarts.isValidIndex(playerIndex))
        {
            return;
        }

        var revengeCart = _revengeCarts[playerIndex];

        if (revengeCart == null)
        {
            return;
        }

        // A cart that is already active is not restarted, so its current run keeps going.
        if (revengeCart.isActive)
        {
            return;
        }

        revengeCart.start(deadPointIndex);
    }
}
