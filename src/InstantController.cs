/*
 * Keeps a fixed pool of instant gimmicks for each type, moves idle ones into a table of active
 * slots, updates them each frame and frees a slot once its instant reports that it is done. Users
 * queue map-entry requests with requestEntryMap, and the next update applies them before updating
 * any instant. The constructor builds every pool, init(map) prepares all of them, reset empties
 * the active slots and destroy tears the pools down.
 */
using System;

/// <summary>
/// インスタントなギミックの管理
/// </summary>
public class InstantController {
    /// <summary>
    /// instant通信マップの要求構造体
    /// </summary>
    private class RequestEntryMap : IComparable<RequestEntryMap> {
        /// <summary>
        /// Receives the result of this request through onCalc, and may be null.
        /// </summary>
        public IUser userInstance;
        public bool enable;
        /// <summary>
        /// Slot index in the active table, not an index into the per-type pool.
        /// </summary>
        public int instantIndex = -1;
        public IntVector3 entryIndex = MapDef.INVALID_INDEX;
        /// <summary>
        /// Orders lexicographically by x, then y, then z, so (1,5,0) sorts before (2,0,0) and equal
        /// cells end up next to each other.
        /// </summary>
        public int CompareTo(RequestEntryMap other) {
            var to = other.entryIndex;
            int c = entryIndex.x.CompareTo(to.x);
            if (c == 0) {
                c = entryIndex.y.CompareTo(to.y);
                if (c == 0) {
                    c = entryIndex.z.CompareTo(to.z);
                }
            }
            return c;
        }
        /// <summary>
        /// Returns the entry to idle for reuse; userInstance is left as is until the next
        /// requestEntryMap overwrites it.
        /// </summary>
        public void reset() {
            instantIndex = -1;
            entryIndex = MapDef.INVALID_INDEX;
            enable = false;
        }
        /// <summary>
        /// Forwards the result to the requesting user, and does nothing when no user was given.
        /// </summary>
        public void onCalc(
            AbstractInstant instance,
            bool entried
        ) {
            if(userInstance == null) { return; }
            userInstance.onCalcInstantRequestEntryMap(instance, entried);
        }
    }
    /// <summary> 種類 </summary>
    public enum INSTANT_TYPE {
        KEEP_OUT_AREA,
        BOMB_SLIDE_AREA,
        MAX,
    }

    /// <summary>
    /// 利用側
    /// </summary>
    public interface IUser {
        void onCalcInstantRequestEntryMap(
            AbstractInstant instant,
            bool entried
        );
    }

    /// <summary>
    /// Sets the size of each type's pool, of the active slot table and of the request queue.
    /// </summary>
    public const int INSTANT_COUNT_MAX = 32;
    //............................................
    private AbstractInstant[] _activeInstants = new AbstractInstant[INSTANT_COUNT_MAX];
    /// <summary>
    /// Counts the requests queued since the last update; it is set back to zero after they are
    /// processed.
    /// </summary>
    private int _entryMapRequestCnt;
    /// <summary>
    /// Request objects are created once and reused, so queuing a request allocates nothing.
    /// </summary>
    private RequestEntryMap[] _entryMapRequests = new RequestEntryMap[INSTANT_COUNT_MAX];
    /// <summary>
    /// Indexed as [type, n]; each type owns INSTANT_COUNT_MAX preallocated instances.
    /// </summary>
    AbstractInstant[,] _instances = new AbstractInstant[(int)INSTANT_TYPE.MAX, INSTANT_COUNT_MAX];
    //============================================
    public InstantController() {
        for(int i=0; i<INSTANT_COUNT_MAX; i++) {
            _instances[(int)INSTANT_TYPE.KEEP_OUT_AREA, i] = new KeepOutArea();
            _instances[(int)INSTANT_TYPE.BOMB_SLIDE_AREA, i] = new BombSlideArea();
        }
        for(int i=0; i<_entryMapRequests.Length; i++) {
            _entryMapRequests[i] = new RequestEntryMap();
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="map"></param>
    public void init( Map map ) {
        // Initializes every pooled instance, active or not.
        for(int i=0; i<_instances.GetLength(0); i++ ) {
            for(int j=0; j<_instances.GetLength(1); j++ ) {
                var instant = _instances[i, j];
                if(instant == null) { continue; }
                instant.init(map);
            }
        }
    }
    /// <summary>
    /// 破棄
    /// </summary>
    public void destroy() {
        for(int i=0; i<_instances.GetLength(0); i++ ) {
            for(int j=0; j<_instances.GetLength(1); j++ ) {
                var instant = _instances[i, j];
                if(instant == null) { continue; }
                instant.destroy();
            }
        }
    }
    /// <summary>
    /// 開始前のリセット
    /// </summary>
    public void reset() {
        for(int i=0; i<_activeInstants.Length; i++) {
            deactivateInstant(i);
        }
    }
    /// <summary>
    /// 一時停止
    /// </summary>
    public void pause() {
        for(int i=0; i<_activeInstants.Length; i++) {
            var instant = _activeInstants[i];
            if(instant == null) { continue; }
            instant.pause();
        }
    }
    /// <summary>
    /// 再開
    /// </summary>
    public void resume() {
        for(int i=0; i<_activeInstants.Length; i++) {
            var instant = _activeInstants[i];
            if(instant == null) { continue; }
            instant.resume();
        }
    }
    /// <summary>
    /// 更新
    /// </summary>
    public void update() {
        // Queued entry requests are applied before instants update, so none of them sees a request
        // from this frame still pending.
        updateEntryMapRequests();
        for(int i=0; i<_activeInstants.Length; i++) {
            var instant = _activeInstants[i];
            if(instant == null) { continue; }
            // A true return means the instant has finished, and its slot is freed at once.
            if(instant.update()) {
                deactivateInstant(i);
            }
        }
    }
    /// <summary>
    /// 有効化する
    /// </summary>
    /// <returns> 起動したインスタンス </returns>
    public T activateInstant<T>( INSTANT_TYPE type ) where T : AbstractInstant {
        // Returns null when every instance of this type is already active.
        var instance = findIdleInstant(type);
        if(instance == null) { return null; }
        // Takes the lowest free slot and passes its index to activate; with no free slot the found
        // instance stays inactive and null is returned.
        for(int i=0; i<_activeInstants.Length; i++) {
            if(_activeInstants[i] != null) { continue; }
            instance.activate(i);
            _activeInstants[i] = instance;
            return instance as T;
        }
        return null;
    }
    /// <summary>
    /// 無効化する
    /// </summary>
    public void deactivateInstant( int index ) {
        // An out-of-range index is ignored.
        if(!_activeInstants.isValidIndex(index)) { return; }
        var instant = _activeInstants[index];
        if(instant == null) { return; }
        // Clears the slot before calling deactivate.
        _activeInstants[index] = null;
        instant.deactivate();
    }
    /// <summary>
    /// 起動しているインスタンス参照
    /// </summary>
    public T getInstant<T>( int index ) where T : AbstractInstant {
        if(!_activeInstants.isValidIndex(index)) { return null; }
        return _activeInstants[index] as T;
    }
    /// <summary>
    /// entry mapの要求をする(各インスタンスが自動で実行されないものはこれ経由で)
    /// </summary>
    public void requestEntryMap( int index, IntVector3 to, IUser user ) {
        // When all INSTANT_COUNT_MAX entries are in use, further requests in the same frame are
        // dropped without notice.
        if(!_entryMapRequests.isValidIndex(_entryMapRequestCnt)) { return; }
        var request = _entryMapRequests[_entryMapRequestCnt];
        request.enable = true;
        request.instantIndex = index;
        request.entryIndex = to;
        request.userInstance = user;
        _entryMapRequestCnt++;
    }
    /// <summary>
    /// entrymap等の要求更新
    /// </summary>
    private void updateEntryMapRequests() {
        if(_entryMapRequestCnt <= 0) { return; }
        if(_entryMapRequestCnt > 1) {
            //シャッフル
            //.............................
            var random = RandomManager.getInstance();
            // Fisher–Yates shuffle over the queued entries, so the order among requests for the
            // same cell differs from frame to frame.
            for(int i=_entryMapRequestCnt; i>1; i-- ) {
                int r = random.range(0, i);
                int index = i-1;
                var temp = _entryMapRequests[r];
                _entryMapRequests[r] = _entryMapRequests[index];
                _entryMapRequests[index] = temp;
            }
            //ソート
            //.............................
            Array.Sort(_entryMapRequests, 0, _entryMapRequestCnt);
        }

        // Holds the last cell actually entered; it is shared across instances, so only one request
        // per cell moves an instance.
        IntVector3 entryed = MapDef.INVALID_INDEX;
        for(int i=0; i<_entryMapRequests.Length && i<_entryMapRequestCnt; i++ ) {
            var request = _entryMapRequests[i];
            // Skips entries with no valid target cell.
            if(!request.enable || request.entryIndex == MapDef.INVALID_INDEX) { continue; }
            request.enable = false;
            var instance = this.getInstant<AbstractInstant>(request.instantIndex);
            // The slot has no active instant, so the user is told with a null instance.
            if(instance == null) {
                request.onCalc(null, false);
                continue;
            }
            bool calced = false;
            var entryIndex = request.entryIndex;
            // After sorting, requests for (3,0,2), (3,0,2) and (4,0,2) get calced true, false and
            // true.
            if(entryed != entryIndex) {
                // The instant leaves its old cell, takes the new index and then enters, in that
                // order.
                instance.exitMap(null);
                instance.setMapIndex(entryIndex);
                instance.entryMap(null);
                entryed = entryIndex;
                calced = true;
            }
            request.onCalc(instance, calced);
            request.reset();
        }
        // Clears the queue even when some entries were skipped.
        _entryMapRequestCnt = 0;
    }
    /// <summary>
    /// 空いているインスタンスを探す
    /// </summary>
    private AbstractInstant findIdleInstant( INSTANT_TYPE type ) {
        int index = (int)type;
        // Rejects type values outside the defined range, including MAX.
        if(index < 0 || (int)INSTANT_TYPE.MAX <= index) { return null; }
        for(int i=0; i<INSTANT_COUNT_MAX; i++) {
            var instant = _instances[index, i];
            // Returns the first pooled instance that is not active.
            if(instant == null || instant.isActive) { continue; }
            return instant;
        }
        return null;
    }
}
