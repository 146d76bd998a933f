/*
 * Keeps a pool of trigger BoxColliders on one kinematic GameObject and turns each explosion's fire
 * cells into boxes, one per straight run of fire, that live for Fire.EXPLOSION_TIME. init creates
 * the object and the first 32 colliders; onExplosion groups each direction's placed fires into
 * line segments and enables a free collider per segment, growing the pool lazily up to 64. update
 * counts lifetimes down and disables expired colliders. findFireCollisionInfo maps a hit collider
 * back to its entry so the fire's invoker can be read.
 */
using UnityEngine;

public class FireCollisionController : FireController.IExplosionListner
{

    /// <summary>
    /// COLLIDER_MAX caps both the pool size and the number of segments gathered from one explosion;
    /// COLLIDER_MIN colliders are created up front.
    /// </summary>
    private const int COLLIDER_MAX = 64;
    private const int COLLIDER_MIN = 32;

    /// <summary>
    /// Entries at or past _colliderCount have no collider yet.
    /// </summary>
    private FireCollisionInfo[] _fireColliders = new FireCollisionInfo[COLLIDER_MAX];

    private int _colliderCount = 0;
    private GameObject _colliderObject = null;

    public struct FireCollisionInfo
    {
        public bool isActive;
        public float lifeTime;
        public BoxCollider collider;
        public Fire.IInvoker invoker;
    }

    /// <summary>
    /// 直線ごとのコライダー範囲データ
    /// </summary>
    public struct ColliderLineData
    {
        public IntVector3 begin;

        public IntVector3 end;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void init(Transform root)
    {
        // コライダーをアタッチするオブジェクトを生成
        _colliderObject = new GameObject("CollisionObject(FireCollisionController)");
        _colliderObject.transform.SetParent(root);
        _colliderObject.tag = "PlayerAttackToBossRobotCollider";

        // 物理演算が効くようにする
        if (_colliderObject != null)
        {
            // A kinematic Rigidbody lets the triggers take part in physics contacts without being
            // moved by forces or gravity.
            var rb = _colliderObject.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            rb.useGravity = false;
        }

        // 初期コライダーの生成
        for (int i = 0; i < COLLIDER_MIN; ++i) { addCollider(); }
    }
	
    /// <summary>
    /// 更新
    /// </summary>
    public void update()
    {
        float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;

        for (int i = 0; i < _colliderCount; ++i)
        {
            // 非アクティブなら対象外
            if (_fireColliders[i].isActive == false) { continue; }

            // With lifeTime 0.5 and deltaTime 0.2 the value goes 0.3, 0.1, -0.1, and the collider
            // is disabled on the third update.
            _fireColliders[i].lifeTime -= deltaTime;
            if (_fireColliders[i].lifeTime > 0.0f) { continue; }

            // 寿命が切れたら無効化
            _fireColliders[i].isActive = false;

            BoxCollider collider = _fireColliders[i].collider;
            if (collider == null) { continue; }
            collider.enabled = false;
        }
    }

    /// <summary>
    /// 炎発生したときの演出のコールバック関数
    /// </summary>
    public void onExplosion(IntVector3 center, FireController.ExplosionResult[][] explosionResults, Fire.IInvoker invoker)
    {
        // 炎を生成した際にコライダーを生成する
        activateCollider(center, explosionResults, invoker);
    }

    /// <summary>
    /// 炎コリジョンコンポーネント検索
    /// </summary>
    public FireCollisionInfo findFireCollisionInfo(BoxCollider collider)
    {
        for (int i = 0; i < _colliderCount; ++i)
        {
            if (_fireColliders[i].collider != collider) { continue; }
            return _fireColliders[i];
        }

        // Not found yields a default entry: inactive, with null collider and invoker.
        return new FireCollisionInfo();
    }

    /// <summary>
    /// 新規コライダーの生成
    /// </summary>
    private void addCollider()
    {
        // コライダーがアタッチされたオブジェクトが生成されていなかったら処理終了
        if (_colliderObject == null) { return; }
        // コライダー数が上限値を超えていたら処理終了
        if (_colliderCount >= _fireColliders.Length) { return; }
        BoxCollider collider = _colliderObject.AddComponent<BoxCollider>();

        collider.isTrigger = true;
        collider.enabled = false;

        // The entry is indexed directly so the struct in the array is changed, not a copy.
        _fireColliders[_colliderCount].collider = collider;
        _fireColliders[_colliderCount].isActive = false;
        _fireColliders[_colliderCount].lifeTime = 0;

        _colliderCount++;
    }

    /// <summary>
    /// 直線軸毎に多重配置が無いようにコライダーを生成
    /// </summary>
    private void activateCollider(ColliderLineData colliderLineData, Fire.IInvoker invoker)
    {
        // 非アクティブであればそれぞれのFireCollisionInfoにColliderを紐付け
        for (int i = 0; i < _fireColliders.Length; ++i)
        {
            // 追加で生成する必要があるかのチェック
            if (i >= _colliderCount) { addCollider(); }

            // アクティブなら次の情報を確認
            if (_fireColliders[i].isActive == true) { continue; }

            // This is the first inactive entry; the pool was grown on reaching _colliderCount, and
            // when all 64 are active no collider is enabled for the segment.
            _fireColliders[i].lifeTime = Fire.EXPLOSION_TIME;
            _fireColliders[i].isActive = true;
            _fireColliders[i].invoker = invoker;

            BoxCollider collider = _fireColliders[i].collider;

            // The box center is the midpoint of the two cell positions raised by 0.5, and its size
            // is the span plus 1 on each axis; if the positions are (0,0,0) and (3,0,0), the
            // center is (1.5,0.5,0) and the size (4,1,1).
            Vector3 beginWorldPos = MapUtility.indexToPos(colliderLineData.begin);
            Vector3 endWorldPos = MapUtility.indexToPos(colliderLineData.end);
            Vector3 LineWorldDirection = endWorldPos - beginWorldPos;
            Vector3 LineWorldRange = LineWorldDirection * 0.5f;

            collider.center = beginWorldPos + LineWorldRange + Vector3.up * 0.5f;
            collider.size = new Vector3(Mathf.Abs(LineWorldDirection.x) + 1.0f,
                                            Mathf.Abs(LineWorldDirection.y) + 1.0f,
                                            Mathf.Abs(LineWorldDirection.z) + 1.0f);
            collider.enabled = true;
            // Exactly one collider is enabled per segment.
            return;
        }
    }

    /// <summary>
    /// 直線軸毎に多重配置が無いようにコライダーを生成
    /// </summary>
    private void activateCollider(IntVector3 center, FireController.ExplosionResult[][] explosionResults, Fire.IInvoker invoker)
    {
        if (explosionResults == null) { return; }

        // Segment buffer for this explosion, filled per direction.
        ColliderLineData[] colliderLineDatas = new ColliderLineData[COLLIDER_MAX];
        int colliderLineDatasCount = 0;
        for (int direccion = 0; direccion < explosionResults.Length; direccion++)
        {
            // 四方向の炎
            FireController.ExplosionResult[] directionExlpotionResult = explosionResults[direccion];
            if (directionExlpotionResult == null) { continue; }
            if (directionExlpotionResult.Length <= 0) { continue; }

            // A direction whose first result is not a placed fire is skipped entirely.
            FireController.ExplosionResult fireResult = directionExlpotionResult[0];
            if (fireResult.result != FireController.ExplosionResult.RESULT.PUT_FIRE) { continue; }

            // 開始地点を指定しコライダーの生成
            IntVector3 putIndex = fireResult.idx;
            ColliderLineData colliderLineData;
            colliderLineData.begin = putIndex;
            colliderLineData.end = putIndex;

            colliderLineDatas[colliderLineDatasCount] = colliderLineData;

            // 各方向に張りつく炎を確認し情報を更新
            for (int i=1; i< directionExlpotionResult.Length; ++i)
            {
                fireResult = directionExlpotionResult[i];
                if (fireResult.result != FireController.ExplosionResult.RESULT.PUT_FIRE) { continue; }

                putIndex = fireResult.idx;
                // A placed fire at the same y as the current end extends the segment; a change in
                // y opens a new one. Results without fire are skipped without ending the run, so y
                // values 0, 0, 1 give a two-cell segment and a one-cell segment.
                if (colliderLineData.end.y == putIndex.y)
                {
                    // 隣接する
                    colliderLineData.end = putIndex;
                    colliderLineDatas[colliderLineDatasCount] = colliderLineData;
                }
                else
                {
                    // 隣接してない
                    colliderLineData.begin = putIndex;
                    colliderLineData.end = putIndex;

                    // The count moves to a fresh slot before the new segment is written, and stops
                    // at the cap.
                    colliderLineDatasCount++;
                    if (colliderLineDatasCount >= COLLIDER_MAX) { break; }

                    colliderLineDatas[colliderLineDatasCount] = colliderLineData;
                }
            }
            if (colliderLineDatasCount >= COLLIDER_MAX) { break; }
            // Advancing the count here closes the direction's last open segment; the checks around
            // it keep the count at or below COLLIDER_MAX.
            colliderLineDatasCount++;
            if (colliderLineDatasCount >= COLLIDER_MAX) { break; }
        }

        for (int i = 0; i < colliderLineDatasCount; i++)
        {
            // Every segment of the explosion shares the same invoker.
            activateCollider(colliderLineDatas[i], invoker);
        }
        
    }
}
