using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class EditorMapController
{
    private const string PLAYER_NUMBER_SUFFIX = "P";
    private const int INVALID_PLAYER_NUMBER = 0;

    private const string COLOR_SHADER_PROPERTY = "_Color";
    private const string TINT_COLOR_SHADER_PROPERTY = "_TintColor";

    private const float RENDERING_MODE_TRANSPARENT = 3f;

    private static readonly IntVector3 PLAYER_SIZE = new IntVector3(1, 2, 1);
    private static readonly IntVector3 BOSS_SIZE = new IntVector3(1, 2, 1);
    private static readonly IntVector3 GOAL_SIZE = new IntVector3(1, 2, 1);
    private static readonly IntVector3 ENEMY_SIZE = new IntVector3(1, 2, 1);
    private static readonly IntVector3 ESCORT_TARGET_SIZE = new IntVector3(1, 2, 1);
    private static readonly IntVector3 ITEM_SIZE = new IntVector3(1, 2, 1);

    private static readonly Vector3 LINE_POS_OFFSET = new Vector3(0.0f, 0.25f, 0.0f);

    //------------------------------------------------------------
    // 構造体
    //------------------------------------------------------------
    public enum MOVE_FLOOR_ROUTE_DIR_TYPE
    {
        X,
        Y,
        Z,
    };

    public struct MoveFloorRoute
    {
        public MOVE_FLOOR_ROUTE_DIR_TYPE dir;
        public int movement;

        //------------------------------------------------------------
        // 生成
        /**
         * @param none
         * @return MoveFloorRoute : create
         */
        public static MoveFloorRoute create()
        {
            MoveFloorRoute route = new MoveFloorRoute
            {
                dir = MOVE_FLOOR_ROUTE_DIR_TYPE.X,
                movement = 0
            };
            return route;
        }
    }

    public struct MapObjectParams
    {
        public MapDef.DIR direction;
        public bool isItemExclude;
        public string enemyName;
        public bool isDispScopeByRidden;
        public float enemyGateSpawnInterval;
        public string enemyGateEnemyName;
        public bool isShaftExtend;
        public List<MoveFloorRoute> moveFloorRoutes;
        public int moveFloorRouteIndex;

        //------------------------------------------------------------
        // 生成
        /**
         * @param none
         * @return MapObjectParams : create
         */
        public static MapObjectParams create()
        {
            MapObjectParams p = new MapObjectParams
            {
                direction = MapDef.DIR.AXIS_Z_PLUS,
                isItemExclude = false,
                enemyName = string.Empty,
                isDispScopeByRidden = false,
                enemyGateSpawnInterval = 3.0f,
                enemyGateEnemyName = string.Empty,
                isShaftExtend = false,
                moveFloorRoutes = new List<MoveFloorRoute>(),
                moveFloorRouteIndex = 0,
            };
            return p;
        }
    }

    //------------------------------------------------------------
    // MapObjectInfo
    public abstract class AbstractMapObjectInfo
    {
        public struct STATE
        {
            public const string IDLE                    = "idle";
            public const string CHANGE_MODEL_REQUEST    = "changeModelRequest";
            public const string MODEL_LOADING           = "modelLoading";
        }

        private string _resourceType = string.Empty;
        private Bit32 _blockProperty = new Bit32();

        private bool _isParent = true;
        private bool _isRandom = false;

        public MapObjectParams mapObjParams = MapObjectParams.create();

        private IntVector3[] _families;

        private BoxCollider _collider;

        private GameObject _itemIcon;

        private MapEditorUI.PALLET_ID _palletId = MapEditorUI.PALLET_ID.INVALID;
        private ItemTypedef.TYPE _itemType = global::ItemTypedef.TYPE.INVALID;

        private FsmSystem _fsm = new FsmSystem();
        private string _modelPackName = string.Empty;
        protected string _modelName = string.Empty;
        protected IHandle _modelPackHandle;

        //------------------------------------------------------------
        // 生成
        /**
         * @param none
         */
        public AbstractMapObjectInfo()
        {
            _fsm.init(new FsmState[]
            {
                new FsmState("idle", null        , null       , null),
                new FsmState("changeModelRequest", entryChangeModelRequest, executeChangeModelRequest, null),
                new FsmState("modelLoading"      , null        , executeModelLoading, null),
            });
        }

        //------------------------------------------------------------
        // プロパティ
        /* アイテムタイプ */
        public ItemTypedef.TYPE itemType
        {
            get { return _itemType; }
            set { _itemType = value; }
        }

        /* リソースタイプ */
        public string resourceType
        {
            get { return _resourceType; }
            set { _resourceType = value; }
        }

        /* オブジェクトが存在するか */
        public virtual bool isExistObject
        {
            get { return (!string.IsNullOrEmpty(_resourceType) || (_palletId != MapEditorUI.PALLET_ID.INVALID) || this.familyCount > 0); }
        }

        public Bit32 blockProperty
        {
            get { return _blockProperty; }
            set { _blockProperty = value; }
        }

        public bool isParent
        {
            get { return _isParent; }
            set { _isParent = value; }
        }

        public bool isRandom
        {
            get { return _isRandom; }
            set { _isRandom = value; }
        }

        public IntVector3[] families
        {
            get { return _families; }
            set { _families = value; }
        }

        public int familyCount
        {
            get { return (_families != null) ? _families.Length : 0; }
        }

        public GameObject itemIcon
        {
            get { return _itemIcon; }
            set { _itemIcon = value; }
        }

        public BoxCollider collider
        {
            get { return _collider; }
            set { _collider = value; }
        }

        public MapEditorUI.PALLET_ID palletId
        {
            get { return _palletId; }
            set { _palletId = value; }
        }

        public virtual int materialColorCount
        {
            get { return 0; }
        }

        public abstract Vector3 position { get; set; }
        public abstract Quaternion rotation { get; set; }
        public abstract Vector3 scale { get; set; }

        //------------------------------------------------------------
        // 更新
        /**
         * @param none
         * @return none
         */
        public virtual void update()
        {
            if (_itemIcon != null)
            {
                _itemIcon.transform.position = this.position;
            }
            _fsm.execute();
        }

        //------------------------------------------------------------
        // モデルの変更
        /**
         * @param modelPackName
         * @param modelName
         * @return none
         */
        public void changeModel(string modelPackName, string modelName)
        {
            ResourceManager resMng = SingletonBaseWithGameObject<ResourceManager>.getInstance();
            if (_modelPackName == modelPackName && resMng.isLoaded(_modelPackHandle))
            {
                if (_modelName == modelName)
                {
                    return;
                }

                _modelName = modelName;
                GameObject prefab = resMng.getAsset<GameObject>(_modelPackHandle, _modelName);
                changeModel(prefab);
                return;
            }

            _modelPackName = modelPackName;
            _modelName = modelName;
            _fsm.setState("changeModelRequest");
        }

        //------------------------------------------------------------
        // クリア
        /**
         * @param none
         * @return none
         */
        public virtual void clear()
        {
            _itemType = ItemTypedef.TYPE.INVALID;
            _resourceType = string.Empty;
            _blockProperty.clear();

            _isParent = true;
            _isRandom = false;
            mapObjParams = MapObjectParams.create();

            _families = null;

            if (_collider != null)
            {
                GameObject.Destroy(_collider);
                _collider = null;
            }

            if (_itemIcon != null)
            {
                GameObject.Destroy(_itemIcon);
                _itemIcon = null;
            }

            _palletId = MapEditorUI.PALLET_ID.INVALID;
        }

        public virtual Color getMaterialColor(int index)
        {
            return Color.white;
        }

        public virtual void setMaterialColor(int index, Color color)
        {
            return;
        }

        //------------------------------------------------------------
        // 選択
        /**
         * @param none
         * @return none
         */
        public virtual void onSelect()
        {
            return;
        }

        //------------------------------------------------------------
        // 選択解除
        /**
         * @param none
         * @return none
         */
        public virtual void onUnselect()
        {
            return;
        }

        //------------------------------------------------------------
        // MapObjectから生成完了時の通知
        /**
         * @param mapObject
         * @return none
         */
        public virtual void onCreateFromMapObject(MapData.MapObject mapObject)
        {
            this.mapObjParams.isItemExclude = mapObject._isItemExclude;
            this.mapObjParams.isDispScopeByRidden = mapObject._isDispScopeByRidden;
            this.mapObjParams.enemyGateSpawnInterval = mapObject._enemyGateSpawnInterval;
            this.mapObjParams.enemyGateEnemyName = mapObject._enemyGateEnemyName;
            this.mapObjParams.isShaftExtend = mapObject._isShaftExtend;

            return;
        }

        //------------------------------------------------------------
        // MapObjectへ変換
        /**
         * @param reductionOffset : Indexから減算する値
         * @return MapData.MapObject : 変換したMapObject
         */
        public virtual MapData.MapObject toMapObject(IntVector3 reductionOffset)
        {
            MapData.MapObject mapObject = new MapData.MapObject();

            mapObject._itemType   = this.itemType;
            mapObject.resourceType = this.resourceType;
            mapObject._isParent    = this.isParent;
            if (this.families != null)
            {
                mapObject._families = this.families.Clone() as IntVector3[];
                for (int index = 0 ; index < mapObject._families.Length ; ++index)
                {
                    mapObject._families[index] -= reductionOffset;
                }
            }

            mapObject._isRandom = this.isRandom;
            mapObject._direction = this.mapObjParams.direction;
            mapObject._isItemExclude = this.mapObjParams.isItemExclude;
            mapObject._isDispScopeByRidden = this.mapObjParams.isDispScopeByRidden;
            mapObject._enemyGateSpawnInterval = this.mapObjParams.enemyGateSpawnInterval;
            mapObject._enemyGateEnemyName = this.mapObjParams.enemyGateEnemyName;
            mapObject._isShaftExtend = this.mapObjParams.isShaftExtend;

            return mapObject;
        }

        //--------------------------------------------------
        // モデル変更リクエスト時のステート
        //--------------------------------------------------
        private void entryChangeModelRequest(FsmSystem fsm)
        {
            ResourceManager resMng = SingletonBaseWithGameObject<ResourceManager>.getInstance();
            if (_modelPackHandle != null)
            {
                resMng.unload(_modelPackHandle);
            }
            _modelPackHandle = resMng.load(_modelPackName);
        }

        private FsmSystem.ACTION executeChangeModelRequest(FsmSystem fsm)
        {
            fsm.setState(STATE.MODEL_LOADING);
            return FsmSystem.ACTION.CONTINUE;
        }

        private FsmSystem.ACTION executeModelLoading(FsmSystem fsm)
        {
            ResourceManager resMng = SingletonBaseWithGameObject<ResourceManager>.getInstance();
            if (!resMng.isLoaded(_modelPackHandle))
            {
                return FsmSystem.ACTION.END;
            }

            GameObject prefab = resMng.getAsset<GameObject>(_modelPackHandle, _modelName);
            changeModel(prefab);

            fsm.setState(STATE.IDLE);
            return FsmSystem.ACTION.CONTINUE;
        }

        protected virtual void changeModel(GameObject prefab)
        {
            return;
        }
    }

    //------------------------------------------------------------
    // 他のオブジェクトへの子供
    public class ChildObjectInfo : AbstractMapObjectInfo
    {
        private AbstractMapObjectInfo _parent;

        //------------------------------------------------------------
        // 生成
        /**
         * @param parent : 親のAbstractMapObjectInfoインスタンス
         */
        public ChildObjectInfo(AbstractMapObjectInfo parent)
        {
            _parent = parent;
        }

        //------------------------------------------------------------
        // プロパティ

        public override Vector3 position
        {
            get { return (_parent != null) ? _parent.position : Vector3.zero; }
            set
            {
                if (_parent == null)
                {
                    return;
                }
                _parent.position = value;
            }
        }

        public override Quaternion rotation
        {
            get { return (_parent != null) ? _parent.rotation : Quaternion.identity; }
            set
            {
                if (_parent == null)
                {
                    return;
                }
                _parent.rotation = value;
            }
        }

        public override Vector3 scale
        {
            get { return (_parent != null) ? _parent.scale : Vector3.zero; }
            set
            {
                if (_parent == null)
                {
                    return;
                }
                _parent.scale = value;
            }
        }

        public override Color getMaterialColor(int index)
        {
            if (_parent == null)
            {
                return Color.white;
            }

            return _parent.getMaterialColor(index);
        }

        public override void setMaterialColor(int index, Color color)
        {
            if (_parent == null)
            {
                return;
            }

            _parent.setMaterialColor(index, color);
        }
    }

    //------------------------------------------------------------
    // バッチ化用
    public class BatchingObjectInfo : AbstractMapObjectInfo
    {
        private MeshBatchingRenderer _renderer;
        private IHandle _shapeHandle;

        private Vector3 _shapePosition = Vector3.zero;
        private Quaternion _shapeRotation = Quaternion.identity;
        private Vector3 _shapeScale = Vector3.one;

        public MeshBatchingRenderer renderer
        {
            get { return _renderer; }
            set { _renderer = value; }
        }

        public IHandle shapeHandle
        {
            get { return _shapeHandle; }
            set { _shapeHandle = value; }
        }

        public override Vector3 position
        {
            get { return _shapePosition; }
            set
            {
                _shapePosition = value;
                updateShapeTRS();
            }
        }

        public override Quaternion rotation
        {
            get { return _shapeRotation; }
            set
            {
                _shapeRotation = value;
                updateShapeTRS();
            }
        }
        public override Vector3 scale
        {
            get { return _shapeScale; }
            set
            {
                _shapeScale = value;
                updateShapeTRS();
            }
        }

        //------------------------------------------------------------
        // クリア
        /**
         * @param none
         * @return none
         */
        public override void clear()
        {
            base.clear();

            if (_renderer != null)
            {
                _renderer.removeShape(_shapeHandle);
            }
            _shapeHandle = null;
            _shapePosition = Vector3.zero;
            _shapeRotation = Quaternion.identity;
            _shapeScale = Vector3.one;

            _renderer = null;
        }

        private void updateShapeTRS()
        {
            if (_renderer == null)
            {
                return;
            }
            if (!_renderer.isValidHandle(_shapeHandle))
            {
                return;
            }

            _renderer.setTRS(_shapeHandle, _shapePosition, _shapeRotation, _shapeScale);
        }
    }

    //------------------------------------------------------------
    // インスタンス派
    public class InstantiateObjectInfo : AbstractMapObjectInfo
    {
        private GameObject _obj;
        private Renderer[] _renderers;
        private Material[] _defaultMaterials;
        private Material[] _materials;

        //------------------------------------------------------------
        // プロパティ

        public GameObject obj
        {
            get { return _obj; }
        }

        public override Vector3 position
        {
            get { return (_obj != null) ? _obj.transform.localPosition : MapUtility.indexToPos(MapDef.INVALID_INDEX); }
            set
            {
                if (_obj == null)
                {
                    return;
                }
                _obj.transform.localPosition = value;
            }
        }

        public override Quaternion rotation
        {
            get { return (_obj != null) ? _obj.transform.localRotation : Quaternion.identity; }
            set
            {
                if (_obj == null)
                {
                    return;
                }
                _obj.transform.localRotation = value;
            }
        }

        public override Vector3 scale
        {
            get { return (_obj != null) ? _obj.transform.localScale : Vector3.one; }
            set
            {
                if (_obj == null)
                {
                    return;
                }
                _obj.transform.localScale = value;
            }
        }

        public override int materialColorCount
        {
            get { return (_materials != null) ? _materials.Length : base.materialColorCount; }
        }

        //------------------------------------------------------------
        // ゲームオブジェクトの構築
        /**
         * @param prefab : ブロックのプレハブ
         * @param root   : 親オブジェクトのTransform
         * @return none
         */
        public void setupGameObject(GameObject prefab, Transform root)
        {
            if (prefab == null)
            {
                return;
            }

            GameObject obj = GameObject.Instantiate(prefab) as GameObject;
            _obj = obj;
            if (root != null)
            {
                obj.transform.SetParent(root);
            }

            _renderers = _obj.GetComponentsInChildren<Renderer>();
            if (_renderers == null)
            {
                return;
            }

            int materialCount = 0;
            for (int i = 0;i < _renderers.Length;++i)
            {
                Renderer render = _renderers[i];
                if (render == null || (!(render is MeshRenderer) && !(render is SkinnedMeshRenderer)))
                {
                    continue;
                }
                Material[] materials = render.sharedMaterials;
                if (materials == null)
                {
                    continue;
                }
                materialCount += materials.Length;
            }

            Shader standardShader = Shader.Find("Standard");
            _defaultMaterials = new Material[materialCount];
            _materials = new Material[materialCount];
            int materialIndex = 0;
            for (int i = 0;i < _renderers.Length;++i)
            {
                Renderer render = _renderers[i];
                if (render == null || (!(render is MeshRenderer) && !(render is SkinnedMeshRenderer)))
                {
                    continue;
                }
                Material[] materials = render.sharedMaterials;
                if (materials == null)
                {
                    continue;
                }
                Material[] rendererMaterials = new Material[materials.Length];
                for (int j = 0;j < materials.Length;++j)
                {
                    Material mat = materials[j];
                    if (mat == null)
                    {
                        continue;
                    }
                    _defaultMaterials[materialIndex] = mat;

                    if (!_materials.isValidIndex(materialIndex))
                    {
                        continue;
                    }
                    Material newMat = new Material(mat);
                    _materials[materialIndex] = newMat;
                    rendererMaterials[j] = newMat;

                    if (newMat.shader.name == "Fuse/Custom/BatchingStandard" && standardShader != null)
                    {
                        newMat.shader = standardShader;
                    }

                    ++materialIndex;
                }

                render.sharedMaterials = rendererMaterials;
            }
        }

        public override Color getMaterialColor(int index)
        {
            if (_renderers == null)
            {
                return Color.white;
            }
            if (_materials == null)
            {
                return Color.white;
            }
            if (!_materials.isValidIndex(index))
            {
                return Color.white;
            }

            Material mat = _materials[index];
            if (mat == null)
            {
                return Color.white;
            }

            if (mat.HasProperty(COLOR_SHADER_PROPERTY))
            {
                return mat.color;
            }
            else if (mat.HasProperty(TINT_COLOR_SHADER_PROPERTY))
            {
                return mat.GetColor(TINT_COLOR_SHADER_PROPERTY);
            }

            return Color.white;
        }
        public override void setMaterialColor(int index, UnityEngine.Color color)
        {
            if (_renderers == null)
            {
                return;
            }
            if (_materials == null)
            {
                return;
            }
            if (!_materials.isValidIndex(index))
            {
                return;
            }

            Material mat = _materials[index];
            if (mat == null)
            {
                return;
            }

            if (mat.HasProperty(COLOR_SHADER_PROPERTY))
            {
                mat.color = color;
            }
            else if (mat.HasProperty(TINT_COLOR_SHADER_PROPERTY))
            {
                mat.SetColor(TINT_COLOR_SHADER_PROPERTY, color);
            }
        }

        public void setAllMaterialAlphaColor(float a)
        {
            if (_materials == null)
            {
                return;
            }
            if (_renderers == null)
            {
                return;
            }

            for (int index = 0;index < _materials.Length;++index)
            {
                Material mat = _materials[index];
                if (mat == null)
                {
                    continue;
                }

                Color color = mat.color;
                color.a = a;
                setMaterialColor(index, color);

                mat.SetFloat("_Mode", RENDERING_MODE_TRANSPARENT);
                mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                mat.SetInt("_ZWrite", 0);
                mat.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                mat.renderQueue = 3000;
                mat.SetOverrideTag("RenderType", "Transparent");
            }
        }

        public void resetShaderPloperty()
        {
            if (_materials == null)
            {
                return;
            }
            if (_renderers == null)
            {
                return;
            }

            for (int index = 0;index < _materials.Length && index < _defaultMaterials.Length;++index)
            {
                Material mat = _materials[index];
                if (mat == null)
                {
                    continue;
                }

                Material srcMat = _defaultMaterials[index];
                if (srcMat == null)
                {
                    continue;
                }

                mat.CopyPropertiesFromMaterial(srcMat);
            }
        }
        
        //------------------------------------------------------------
        // クリア
        /**
         * @param none
         * @return none
         */
        public override void clear()
        {
            base.clear();

            GameObject.Destroy(_obj);
            _obj = null;
        }

        protected override void changeModel(GameObject prefab)
        {
            if (prefab == null)
            {
                return;
            }
            if (_obj != null)
            {
                GameObject.Destroy(_obj);
            }
            setupGameObject(prefab, null);
            if (_obj != null)
            {
                _obj.transform.position = colliderCenterToObjectPos(this.collider.center);
                _obj.transform.rotation = Quaternion.AngleAxis(MapDef.getAngle(this.mapObjParams.direction), Vector3.up);
            }
        }
    }

    //------------------------------------------------------------
    // 移動床用
    public class MoveFloorObjectInfo : InstantiateObjectInfo
    {
        private GameObject _routeIconPrefab = null;
        private List<MoveRouteIconInfo> _routeIcons = new List<MoveRouteIconInfo>();
        private DrawLine _line;

        //------------------------------------------------------------
        // 生成
        /**
         * @param none
         */
        public MoveFloorObjectInfo()
        {
        }

        //------------------------------------------------------------
        // プロパティ

        public GameObject routeIconPrefab
        {
            get { return _routeIconPrefab; }
            set { _routeIconPrefab = value; }
        }

        //------------------------------------------------------------
        // MapObjectへ変換
        /**
         * @param reductionOffset : Indexから減算する値
         * @return MapData.MapObject : 変換したMapObject
         */
        public override MapData.MapObject toMapObject(IntVector3 reductionOffset)
        {
            MapData.MapObject mapObject = base.toMapObject(reductionOffset);
            if (_routeIcons == null)
            {
                return mapObject;
            }

            mapObject._moveFloorRoutes = new IntVector3[_routeIcons.Count];
            IntVector3 nowIndex = MapUtility.posToIndex(this.position) - reductionOffset;

            for (int index = 0 ; index < _routeIcons.Count ; ++index)
            {
                nowIndex += getMoveIntVec(index);
                mapObject._moveFloorRoutes[index] = nowIndex;
            }
            return mapObject;
        }

        //------------------------------------------------------------
        // 更新
        /**
         * @param none
         * @return none
         */
        public override void update()
        {
            base.update();

            if (_routeIcons.Count != this.mapObjParams.moveFloorRoutes.Count)
            {
#if UNITY_EDITOR
                if (!Application.isEditor)
                {
                    Debug.LogError("AbstractMoveFloorObjectInfo::update() _routeIcons != mapObjParams.moveFloorRoutes");
                }
#endif
            }
            if (_line == null)
            {
                return;
            }

            Color       psychedelicColor      = Color.HSVToRGB(Mathf.Repeat(Time.time, 1f), 1f, 1f);
            _line.color = psychedelicColor;

            if (_routeIcons == null)
            {
                return;
            }
            if (this.obj == null)
            {
                return;
            }
            Vector3[] points = _line.vertices;
            if (points == null)
            {
                return;
            }

            points[0] = this.position + LINE_POS_OFFSET;

            for (int index = 0 ; index < _routeIcons.Count ; ++index)
            {
                MoveRouteIconInfo info = _routeIcons[index];
                Renderer render = info.renderer;
                if (render == null)
                {
                    continue;
                }
                Material material = render.material;
                if (material == null)
                {
                    continue;
                }

                if (index == this.mapObjParams.moveFloorRouteIndex)
                {
                    material.color = Color.green;
                }
                else
                {
                    material.color = Color.white;
                }

                GameObject iconObj = info.obj;
                if (iconObj == null)
                {
                    continue;
                }
                Vector3 iconPos = MapUtility.indexToPos(getMoveIntVec(index));
                if (index <= 0)
                {
                    iconObj.transform.position = this.position + iconPos;
                    points[index + 1] = iconObj.transform.position + LINE_POS_OFFSET;
                }
                else
                {
                    GameObject befIconObj = _routeIcons[index - 1].obj;
                    if (befIconObj == null)
                    {
                        continue;
                    }

                    iconObj.transform.position = befIconObj.transform.position + iconPos;

                    points[index + 1] = iconObj.transform.position + LINE_POS_OFFSET;
                }
            }
        }

        //------------------------------------------------------------
        // MapObjectから生成完了時の通知
        /**
         * @param mapObject
         * @return none
         */
        public override void onCreateFromMapObject(MapData.MapObject mapObject)
        {
            base.onCreateFromMapObject(mapObject);

            IntVector3[] moves = mapObject._moveFloorRoutes;
            if (moves == null)
            {
                return;
            }

            IntVector3 nowIndex = MapUtility.posToIndex(this.position);

            for (int index = this.mapObjParams.moveFloorRoutes.Count ; index < moves.Length ; ++index)
            {
                addRoute();
            }
            for (int index = 0 ; index < moves.Length ; ++index)
            {
                IntVector3 route = moves[index] - nowIndex;
                nowIndex = moves[index];

                MoveFloorRoute info = this.mapObjParams.moveFloorRoutes[index];

                if (route.x != 0)
                {
                    info.dir = MOVE_FLOOR_ROUTE_DIR_TYPE.X;
                    info.movement = route.x;
                }
                else if (route.y != 0)
                {
                    info.dir = MOVE_FLOOR_ROUTE_DIR_TYPE.Y;
                    info.movement = route.y;
                }
                else if (route.z != 0)
                {
                    info.dir = MOVE_FLOOR_ROUTE_DIR_TYPE.Z;
                    info.movement = route.z;
                }

                this.mapObjParams.moveFloorRoutes[index] = info;
            }
            setRouteActive(false);
        }

        //------------------------------------------------------------
        // 移動床オブジェクトの初期化
        /**
         * @param none
         * @return none
         */
        public void setupMoveFloor()
        {
            List<MoveFloorRoute> moveRoute = new List<MoveFloorRoute>();
            this.mapObjParams.moveFloorRoutes = moveRoute;

            _line = this.obj.AddComponent<DrawLine>();
            _line.material = new Material(Shader.Find("Sprites/Default"));
            _line.mode = DrawLine.MODE.STRIP;
            _line.useWorldSpace = true;
            _line.enabled = false;
        }

        //------------------------------------------------------------
        // indexIntVectorの取得
        /**
         * @param indexに対する取得
         * @return 取得した値
         */
        public IntVector3 getMoveIntVec(int routeIndex)
        {
            IntVector3 getValue = IntVector3.ZERO;

            List<MoveFloorRoute> routes = this.mapObjParams.moveFloorRoutes;
            if (routes == null)
            {
                return getValue;
            }
            if (routeIndex >= routes.Count || routeIndex < 0)
            {
                return getValue;
            }

            switch (routes[routeIndex].dir)
            {
            case MOVE_FLOOR_ROUTE_DIR_TYPE.X:
                getValue.x = routes[routeIndex].movement;
                break;
            case MOVE_FLOOR_ROUTE_DIR_TYPE.Y:
                getValue.y = routes[routeIndex].movement;
                break;
            case MOVE_FLOOR_ROUTE_DIR_TYPE.Z:
                getValue.z = routes[routeIndex].movement;
                break;
            default:
                break;
            }

            return getValue;
        }

        //------------------------------------------------------------
        // ルート追加
        /**
         * @param none
         * @return none
         */
        public void addRoute()
        {
            if (_routeIconPrefab == null)
            {
                return;
            }
            if (this.obj == null)
            {
                return;
            }

            List<MoveFloorRoute> moveRoute = this.mapObjParams.moveFloorRoutes;
            if (moveRoute == null)
            {
                return;
            }

            GameObject   iconObj = GameObject.Instantiate(_routeIconPrefab) as GameObject;
            if (iconObj == null)
            {
                return;
            }
            iconObj.transform.SetParent(this.obj.transform.parent);

            MoveRouteIconInfo   iconInfo = new MoveRouteIconInfo {
                obj      = iconObj,
                renderer = iconObj.GetComponentInChildren < Renderer > (),
            };
            _routeIcons.Add(iconInfo);

            MoveFloorRoute route = MoveFloorRoute.create();
            moveRoute.Add(route);

            Vector3[]     vertices = _line.vertices;
            int           num      = _routeIcons.Count + 1;
            if (vertices == null || vertices.Length == num)
            {
                return;
            }

            Array.Resize(ref vertices, num);
            _line.vertices = vertices;
        }

        //------------------------------------------------------------
        // ルート削除
        /**
         * @param none
         * @return none
         */
        public void removeLastRoute()
        {
            if (_routeIconPrefab == null)
            {
                return;
            }

            List<MoveFloorRoute> moveRoute = this.mapObjParams.moveFloorRoutes;
            if (moveRoute == null)
            {
                return;
            }

            if (moveRoute.Count <= 1)
            {
                return;
            }

            moveRoute.RemoveAt(moveRoute.Count - 1);

            MoveRouteIconInfo iconInfo = _routeIcons[_routeIcons.Count - 1];
            GameObject       iconObj   = iconInfo.obj;
            if (iconObj != null)
            {
                GameObject.Destroy(iconObj);
            }
            else
            {
#if UNITY_EDITOR
                if (!Application.isEditor)
                {
                    Debug.LogError("AbstractMoveFloorObjectInfo::update() ruteIcons[ruteIcons.Count - 1] error!!");
                }
#endif
            }

            _routeIcons.RemoveAt(_routeIcons.Count - 1);

            this.mapObjParams.moveFloorRouteIndex = System.Math.Min(this.mapObjParams.moveFloorRouteIndex, (moveRoute.Count - 1));
            this.mapObjParams.moveFloorRouteIndex = System.Math.Max(this.mapObjParams.moveFloorRouteIndex, 0);

            Vector3[] vertices = _line.vertices;
            int       num      = _routeIcons.Count + 1;
            if (vertices == null || vertices.Length == num)
            {
                return;
            }

            Array.Resize(ref vertices, num);
            _line.vertices = vertices;
        }

        //------------------------------------------------------------
        // 選択時, 非選択時
        public override void onSelect()
        {
            setRouteActive(true);
            _line.enabled = true;
        }

        public override void onUnselect()
        {
            setRouteActive(false);
            _line.enabled = false;
        }

        /* ***********************************************************
         * description : ルートのオブジェクトをアクティブにするか
         * arg_        : isActive    アクティブにするか
         * return      : none
         *************************************************************/
        public void setRouteActive(bool isActive)
        {
            if (_routeIcons == null)
            {
                return;
            }

            foreach (MoveRouteIconInfo iconInfo in _routeIcons)
            {
                GameObject obj = iconInfo.obj;
                if (obj == null)
                {
                    continue;
                }
                obj.SetActive(isActive);
            }
        }

        //--------------------------------------------------
        // クリア
        public override void clear()
        {
            base.clear();

            foreach (MoveRouteIconInfo iconInfo in _routeIcons)
            {
                GameObject.Destroy(iconInfo.obj);
            }
            _routeIcons.Clear();
        }
    };

    //------------------------------------------------------------
    // パレット用データ
    public struct BrushData
    {
        public GameObject   prefab;
    };

    //------------------------------------------------------------
    // 移動床用ルート向けアイコン
    public struct MoveRouteIconInfo
    {
        public GameObject obj;
        public Renderer renderer;
    }

    //------------------------------------------------------------
    // プレハブ
    [Serializable]
    public struct Prefabs
    {
        public GameObject player;
        public GameObject playerNo;
        public GameObject goal;
        public GameObject boss;
        public GameObject area;
        public GameObject camTarget;
        public GameObject cone;
        public GameObject itemBox;
    }

    //------------------------------------------------------------
    // ブロックデータ
    public struct ResourceInfo
    {
        public BlockShapeData.BoolArray2D[] shapeData;
        public GameObject prefab;
        public Bit32 blockProperty;
        public GameObject attachPrefab;
    }

    //------------------------------------------------------------
    // ブロック描画用データ
    public struct RendererData
    {
        public MeshBatchingRenderer batchingRenderer;
        public ResourceInfo resourceInfo;
        public int meshCount;
    }

    //------------------------------------------------------------
    // メンバ変数
    //------------------------------------------------------------

    private Transform _mapRoot;

    private Hashtable _rendererDatas = new Hashtable();

    private Hashtable _statueNames = new Hashtable();

    private AbstractMapObjectInfo[,,] _mapPlacementDatas;

    private MapData _mapData;
    private BlockCommonDataTable _blockCommonDataTableCache;

    private string _mapResourcePath = string.Empty;

    private Prefabs _prefabs = new Prefabs();

    private AbstractMapEditorObject.SelectEvents _objSelectEvents = new AbstractMapEditorObject.SelectEvents();

    private AbstractMapObjectInfo[] _playerStartPoints = new AbstractMapObjectInfo[8];
    private int                     _playerStartPointCount = 0;

    private AbstractMapObjectInfo[] _enemyStartPoints = new AbstractMapObjectInfo[32];
    private int                     _enemyStartPointCount = 0;

    private AbstractMapObjectInfo[] _escortTargetStartPoints = new AbstractMapObjectInfo[8];
    private int                     _escortTargetStartPointCount = 0;

    private AbstractMapObjectInfo   _bossStartPoint = null;
    private EnemyDataTable _enemyDataTable;

    private AbstractMapObjectInfo   _goalPoint = null;

    private MapEditorArea[]         _areas        = new MapEditorArea[13];
    private int                     _areaCount    = 0;
    private bool                    _dispAreas    = false;
    private bool                    _areaColEnable   = false;

    private MapEditorCameraTarget[] _camTargets      = new MapEditorCameraTarget[32];
    private int                     _camTargetCount  = 0;
    private bool                    _dispCamTargets  = false;
    private bool                    _camTargetColEnable = true;

    private int                     _revengeCartIndexY;

    private string  _mapItemDataId = string.Empty;
    private MapObjectInfoFactory _factory = new MapObjectInfoFactory();

    private IntVector3  _minIndex = IntVector3.ZERO;
    private IntVector3  _maxIndex = IntVector3.ZERO;

    private string _resourceType = string.Empty;

    private bool                    _isClassic       = false;

    private GameObject              _baseColliderObj;

    public EditorMapController()
    {
        _factory.init(61);
    }


    //------------------------------------------------------------
    // プロパティ
    //------------------------------------------------------------

    public int         mapLengthX      { get { return (_mapPlacementDatas != null) ? _mapPlacementDatas.GetLength(0) : 0; } }
    public int         mapLengthY      { get { return (_mapPlacementDatas != null) ? _mapPlacementDatas.GetLength(1) : 0; } }
    public int         mapLengthZ      { get { return (_mapPlacementDatas != null) ? _mapPlacementDatas.GetLength(2) : 0; } }

    public IntVector3  minIndex        { get { return (_minIndex); } }
    public IntVector3  maxIndex        { get { return (_maxIndex); } }

    public int         revengeCartIndexY  { 
        get { return (_revengeCartIndexY); } 
        set { _revengeCartIndexY = value; } 
    }

    protected Transform mapRoot             { get { return _mapRoot; } }

    public bool  isEnablePlayerAdditive  { get { return (_playerStartPointCount < 8); } }
    public bool  isEnableEnemyAdditive   { get { return (_enemyStartPointCount < 32); } }
    public bool  isEnableBossAdditive    { get { return (_bossStartPoint == null); } }
    public bool  isEnableGoalAdditive    { get { return (_goalPoint == null); } }
    public bool  isEnableAreaAdditive    { get { return (_areaCount         < 13); } }
    public bool  isEnableCamTargetAdditive { get { return (_camTargetCount   < 32); } }
    public bool  isEnableEscortTargetAdditive { get { return (_escortTargetStartPointCount   < 8); } }

    public string mapItemDataId         { get { return _mapItemDataId; } }

    public bool  isClassic              { 
        get { return (_isClassic); } 
        set { _isClassic = value; }
    }

    public string resourceType {
        get { return _resourceType; }
        set { _resourceType = value; }
    }

    //------------------------------------------------------------
    // MapDataのロード
    /**
     * @param filePath : MapDataのパス
     * @return MapData
     */
    public static MapData loadMapData(string filePath)
    {
        if (!string.IsNullOrEmpty(filePath))
        {
            return loadDataAsset<MapData>(filePath);
        }

        return ScriptableObject.CreateInstance<MapData>();
    }

    //------------------------------------------------------------
    // プレハブのロード
    /**
     * @param prefabName : プレハブ名
     * @return プレハブ
     */
    public static GameObject loadPrefab(string prefabName)
    {
        return loadPrefabAsset(prefabName);
    }

    //------------------------------------------------------------
    // MapResourceDataのロード
    /**
     * @param mapResourceFileName : リソースファイル名
     * @return マップリソース情報
     */
    public static MapResourceData loadMapResource(string mapResourceFileName)
    {
        if (string.IsNullOrEmpty(mapResourceFileName))
        {
            return null;
        }

        return loadDataAsset<MapResourceData>(mapResourceFileName);
    }

    //------------------------------------------------------------
    // コライダーの中心位置を生成座標へ変換
    /**
     * @param colliderCenter : コライダーの中心
     * @return 生成座標
     */
    public static Vector3 colliderCenterToObjectPos(Vector3 colliderCenter)
    {
        return colliderCenter - Vector3.up * (MapDef.MINIMUM_BOX_SIZE.y * 0.5f);
    }

    public static Vector3 objectPosToColliderCenter(Vector3 objectPos)
    {
        return objectPos + Vector3.up * (MapDef.MINIMUM_BOX_SIZE.y * 0.5f);
    }

    //------------------------------------------------------------
    // Xインデックスが有効か
    /**
     * @param xIndex : X
     * @return インデックスが有効かどうか
     */
    public bool isValidIndexX(int xIndex)
    {
        if (_mapPlacementDatas == null)
        {
            return false;
        }

        if (xIndex >= _mapPlacementDatas.GetLength(0) || (0 > xIndex))
        {
            return false;
        }

       return true;
    }

    //------------------------------------------------------------
    // Yインデックスが有効か
    /**
     * @param yIndex : Y
     * @return インデックスが有効かどうか
     */
    public bool isValidIndexY(int yIndex)
    {
        if (_mapPlacementDatas == null)
        {
            return false;
        }

        if (yIndex >= _mapPlacementDatas.GetLength(1) || (0 > yIndex))
        {
            return false;
        }

        return true;
    }

    //------------------------------------------------------------
    // Zインデックスが有効か
    /**
     * @param zIndex : Z
     * @return インデックスが有効かどうか
     */
    public bool isValidIndexZ(int zIndex)
    {
        if (_mapPlacementDatas == null)
        {
            return false;
        }

        if (zIndex >= _mapPlacementDatas.GetLength(2) || (0 > zIndex))
        {
            return false;
        }

        return true;
    }

    //------------------------------------------------------------
    // インデックスが有効か
    /**
     * @param xIndex : X
     * @param yIndex : Y
     * @param zIndex : Z
     * @return インデックスが有効かどうか
     */
    public bool isValidIndex(int xIndex, int yIndex, int zIndex)
    {
        if (_mapPlacementDatas == null)
        {
            return false;
        }

        if (xIndex >= _mapPlacementDatas.GetLength(0) || (0 > xIndex))
        {
            return false;
        }
        if (yIndex >= _mapPlacementDatas.GetLength(1) || (0 > yIndex))
        {
            return false;
        }
        if (zIndex >= _mapPlacementDatas.GetLength(2) || (0 > zIndex))
        {
            return false;
        }

        return true;
    }

    //------------------------------------------------------------
    // インデックスが有効か
    /**
     * @param index : Index
     * @return インデックスが有効かどうか
     */
    public bool isValidIndex(IntVector3 index)
    {
        return isValidIndex(index.x, index.y, index.z);
    }

    //------------------------------------------------------------
    // 形状データを考慮してインデックスが有効か
    /**
     * @param xIndex     : X
     * @param yIndex     : Y
     * @param zIndex     : Z
     * @param shapeData  : 形状データ
     * @return インデックスが有効かどうか
     */
    public bool isValidIndex(int xIndex, int yIndex, int zIndex, BlockShapeData.BoolArray2D[] shapeDatas)
    {
        if (shapeDatas == null)
        {
            return false;
        }

        IntVector3  baseIndex = MapDef.INVALID_INDEX;
        IntVector3  index = IntVector3.ZERO;
        for (index.x = 0;index.x < shapeDatas.Length;++index.x)
        {
            for (index.y = 0;index.y < shapeDatas[index.x].length;++index.y)
            {
                for (index.z = 0;index.z < shapeDatas[index.x][index.y].length;++index.z)
                {
                    if (!shapeDatas[index.x][index.y][index.z])
                    {
                        continue;
                    }
                    if (baseIndex == MapDef.INVALID_INDEX)
                    {
                        baseIndex = index;
                    }

                    IntVector3  calcIndex = index - baseIndex;
                    if (!isValidIndex(
                        xIndex + calcIndex.x,
                        yIndex + calcIndex.y,
                        zIndex + calcIndex.z))
                    {
                        return false;//１つでも無効なインデックスがあれば無効と判定
                    }
                }
            }
        }

        return (baseIndex != MapDef.INVALID_INDEX);
    }

    //------------------------------------------------------------
    // インデックス版
    public bool isValidIndex(IntVector3 index, BlockShapeData.BoolArray2D[] shapeDatas)
    {
        return isValidIndex(index.x, index.y, index.z, shapeDatas);
    }

    //------------------------------------------------------------
    // オブジェクトが存在するか
    public bool isExistIndex(int xIndex, int yIndex, int zIndex)
    {
        AbstractMapObjectInfo   info = getMapObjectInfo(xIndex, yIndex, zIndex);
        return (info != null && info.isExistObject);
    }

    public bool isExistIndex(IntVector3 index)
    {
        return isExistIndex(index.x, index.y, index.z);
    }

    public bool isExistIndex(int xIndex, int yIndex, int zIndex, BlockShapeData.BoolArray2D[] shapeDatas)
    {
        if (shapeDatas == null)
        {
            return false;
        }

        IntVector3  baseIndex = MapDef.INVALID_INDEX;
        IntVector3  index = IntVector3.ZERO;
        for (index.x = 0;index.x < shapeDatas.Length;++index.x)
        {
            for (index.y = 0;index.y < shapeDatas[index.x].length;++index.y)
            {
                for (index.z = 0;index.z < shapeDatas[index.x][index.y].length;++index.z)
                {
                    if (!shapeDatas[index.x][index.y][index.z])
                    {
                        continue;
                    }
                    if (baseIndex == MapDef.INVALID_INDEX)
                    {
                        baseIndex = index;
                    }

                    IntVector3  calcIndex = index - baseIndex;
                    if (isExistIndex(
                        xIndex + calcIndex.x,
                        yIndex + calcIndex.y,
                        zIndex + calcIndex.z))
                    {
                        return true;//１つでも存在し有効なインデックスがあれば存在すると判定
                    }
                }
            }
        }

        return false;
    }

    //------------------------------------------------------------
    // インデックス版
    public bool isExistIndex(IntVector3 index, BlockShapeData.BoolArray2D[] shapeDatas)
    {
        return isExistIndex(index.x, index.y, index.z, shapeDatas);
    }

    //------------------------------------------------------------
    // IndexからMapObjectInfoを取得
    /**
     * @param xIndex : X
     * @param yIndex : Y
     * @param zIndex : Z
     * @return 取得成功したらMapObjectInfo, 失敗したらnull
     */
    public AbstractMapObjectInfo getMapObjectInfo(int xIndex, int yIndex, int zIndex)
    {
        if (!isValidIndex(xIndex, yIndex, zIndex))
        {
            return null;
        }

        return _mapPlacementDatas[xIndex, yIndex, zIndex];
    }

    //------------------------------------------------------------
    // indexVetorでのMapObjectInfoを取得
    /**
     * @param index : Index
     * @return 取得成功したらMapObjectInfo, 失敗したらnull
     */
    public AbstractMapObjectInfo getMapObjectInfo(IntVector3 index)
    {
        if (!isValidIndex(index))
        {
            return null;
        }

        return _mapPlacementDatas[index.x, index.y, index.z];
    }

    //------------------------------------------------------------
    // リソースタイプからMapResourceを取得
    /**
     * @param resourceType : リソースタイプ
     * @return 取得したMapResource
     */
    public GameObject getMapResource(string resourceType)
    {
        if (!_rendererDatas.ContainsKey(resourceType))
        {
            return null;
        }
        var value = _rendererDatas[resourceType];
        if (value == null)
        {
            return null;
        }
        if (!(value is RendererData))
        {
            return null;
        }
        RendererData    rendererData = (RendererData)value;
        return rendererData.resourceInfo.prefab;
    }

    //------------------------------------------------------------
    // リソースのブロック特性を取得
    /**
     * @param resourceType : リソースタイプ
     * @return ブロック特性
     */
    public Bit32 getBlockProperty(string resourceType)
    {
        if (!_rendererDatas.ContainsKey(resourceType))
        {
            return new Bit32();
        }
        var value = _rendererDatas[resourceType];
        if (value == null)
        {
            return new Bit32();
        }
        if (!(value is RendererData))
        {
            return new Bit32();
        }
        RendererData rendererData = (RendererData)value;
        return rendererData.resourceInfo.blockProperty;
    }

    //------------------------------------------------------------
    // リソースの形状データを取得
    /**
     * @param resourceType : リソースタイプ
     * @return ブロック形状
     */
    public BlockShapeData.BoolArray2D[] getMapResourceShapeDatas(string resourceType)
    {
        if (!_rendererDatas.ContainsKey(resourceType))
        {
            return null;
        }
        var value = _rendererDatas[resourceType];
        if (value == null)
        {
            return null;
        }
        if (!(value is RendererData))
        {
            return null;
        }
        RendererData rendererData = (RendererData)value;
        return rendererData.resourceInfo.shapeData;
    }

    //------------------------------------------------------------
    // リソースのサイズを取得
    /**
     * @param resourceType : リソースタイプ
     * @return サイズ
     */
    public IntVector3 getMapResourceSize(string resourceType)
    {
        BlockShapeData.BoolArray2D[] shapes = getMapResourceShapeDatas(resourceType);
        if (shapes == null)
        {
            return (IntVector3.ZERO);
        }

        IntVector3 size = IntVector3.ZERO;
        size.x = shapes.Length;
        if (size.x <= 0)
        {
            return (size);
        }

        size.y = shapes[0].length;
        if (size.y <= 0)
        {
            return (size);
        }

        size.z = shapes[0][0].length;

        return (size);
    }

    //------------------------------------------------------------
    // 形状の基準インデックスを取得
    /**
     * @param resourceType : リソースタイプ
     * @return 基準インデックス
     */
    public IntVector3 getShapeBaseIndex(string resourceType)
    {
        BlockShapeData.BoolArray2D[] shapes = getMapResourceShapeDatas(resourceType);
        if (shapes == null)
        {
            return (MapDef.INVALID_INDEX);
        }

        IntVector3 baseIndex = IntVector3.ZERO;
        for (baseIndex.x = 0;baseIndex.x < shapes.Length;++baseIndex.x)
        {
            for (baseIndex.y = 0;baseIndex.y < shapes[baseIndex.x].length;++baseIndex.y)
            {
                for (baseIndex.z = 0;baseIndex.z < shapes[baseIndex.x][baseIndex.y].length;++baseIndex.z)
                {
                    if (shapes[baseIndex.x][baseIndex.y][baseIndex.z])
                    {
                        return new IntVector3(baseIndex.x, baseIndex.y, baseIndex.z);
                    }
                }
            }
        }

        return MapDef.INVALID_INDEX;
    }

    //------------------------------------------------------------
    // 結合情報の取得
    /**
     * @param resourceType : リソースタイプ
     * @return 取得したアタッチリソース
     */
    public GameObject getAttachResource(string resourceType)
    {
        if (!_rendererDatas.ContainsKey(resourceType))
        {
            return null;
        }
        var value = _rendererDatas[resourceType];
        if (value == null)
        {
            return null;
        }
        if (!(value is RendererData))
        {
            return null;
        }
        RendererData rendererData = (RendererData)value;
        return rendererData.resourceInfo.attachPrefab;
    }

    //------------------------------------------------------------
    // マップデータから構築
    /**
     * @param mapData : マップを構築するマップデータ
     * @return none
     */
    public void createMap(MapData mapData)
    {
        destroyMap();

        _mapData = mapData;
        _mapPlacementDatas = new AbstractMapObjectInfo[MapDef.MAX_SIZE.x, MapDef.MAX_SIZE.y, MapDef.MAX_SIZE.z];

        if (_mapData == null)
        {
            return;
        }

        MapData.MapObjectArray2D[] mapObjectArray2d = _mapData.mapObjects;
        if (mapObjectArray2d != null)
        {
            for (int xIndex = 0 ; xIndex < mapObjectArray2d.Length ; xIndex++)
            {
                for (int yIndex = 0 ; yIndex < mapObjectArray2d[xIndex].length ; yIndex++)
                {
                    for (int zIndex = 0 ; zIndex < mapObjectArray2d[xIndex][yIndex].length ; zIndex++)
                    {
                        MapData.MapObject   mapObject   = mapObjectArray2d[xIndex][yIndex][zIndex];

                        /* resourceTypeからレンダラを決定します. */
                        string resourceType = mapObject.resourceType;
                        if (!_rendererDatas.ContainsKey(resourceType))
                        {
                            continue;
                        }
                        var value = _rendererDatas[resourceType];
                        if (value == null)
                        {
                            continue;
                        }
                        if (!(value is RendererData))
                        {
                            continue;
                        }
                        RendererData    rendererData    = (RendererData)value;
                        ++rendererData.meshCount;
                        _rendererDatas[resourceType] = rendererData;
                    }
                }
            }

            //レンダラの追加するメッシュ数確定
            foreach (DictionaryEntry pair in _rendererDatas)
            {
                var value = pair.Value;
                if (value == null)
                {
                    continue;
                }
                if (!(value is RendererData))
                {
                    continue;
                }
                RendererData rendererData = (RendererData)value;
                MeshBatchingRenderer    renderer        = rendererData.batchingRenderer;
                if (renderer == null)
                {
                    continue;
                }
                renderer.resize(rendererData.meshCount);
            }

            _minIndex = new IntVector3(this.mapLengthX, this.mapLengthY, this.mapLengthZ);
            _maxIndex = new IntVector3(0, 0, 0);

            IntVector3 index = IntVector3.ZERO;
            for (index.x = 0 ; index.x < _mapPlacementDatas.GetLength(0) ; index.x++)
            {
                if (mapObjectArray2d.Length <= index.x)
                {
                    break;
                }

                for (index.y = 0 ; index.y < _mapPlacementDatas.GetLength(1) ; index.y++)
                {
                    if (mapObjectArray2d[index.x].length <= index.y)
                    {
                        break;
                    }

                    for (index.z = 0 ; index.z < _mapPlacementDatas.GetLength(2) ; index.z++)
                    {
                        if (mapObjectArray2d[index.x][index.y].length <= index.z)
                        {
                            break;
                        }

                        if (isExistIndex(index.x, index.y, index.z))
                        {
                            continue;
                        }

                        MapData.MapObject   mapObject   = mapObjectArray2d[index.x][index.y][index.z];
                        if (mapObject.resourceType != string.Empty)
                        {
                            _minIndex = IntVector3.min(_minIndex, index);
                            _maxIndex = IntVector3.max(_maxIndex, index);
                        }

                        AbstractMapObjectInfo   info    = createMapObjectInfo(index, mapObject);
                        setMapObjectInfo(index, info);
                    }
                }
            }
        }

        onCreated(_mapData);
    }

    //------------------------------------------------------------
    // ブロック描画用データを開放
    /**
     * @param none
     * @return none
     */
    public void destroyRendererDatas()
    {
        foreach (DictionaryEntry pair in _rendererDatas)
        {
            var value = pair.Value;
            if (value == null)
            {
                continue;
            }
            if (!(value is RendererData))
            {
                continue;
            }
            RendererData rendererData = (RendererData)value;
            if (rendererData.batchingRenderer != null)
            {
                GameObject.Destroy(rendererData.batchingRenderer.gameObject);
                rendererData.batchingRenderer = null;
            }

            rendererData.resourceInfo.prefab = null;
        }
        _rendererDatas.Clear();
    }

    //------------------------------------------------------------
    // Rendererの取得
    public MeshBatchingRenderer getBatchingRenderer(string resourceType)
    {
        if (!_rendererDatas.ContainsKey(resourceType))
        {
            return null;
        }
        var value = _rendererDatas[resourceType];
        if (value == null)
        {
            return null;
        }
        if (!(value is RendererData))
        {
            return null;
        }
        RendererData rendererData = (RendererData)value;
        return rendererData.batchingRenderer;
    }

    //------------------------------------------------------------
    // 初期化
    /**
     * @param mapRoot         : マップの親Transform
     * @param prefabs         : 初期化するのに必要なプレハブ
     * @param enemyDataTable  : 敵データテーブル
     * @param enemyAiResHdl   : 敵AIリソースのハンドル
     * @param objSelectEvents : 選択イベント
     * @return none
     */
    public void init(
        Transform mapRoot,
        Prefabs prefabs,
        EnemyDataTable enemyDataTable,
        IHandle enemyAiResHdl,
        AbstractMapEditorObject.SelectEvents objSelectEvents)
    {
        _mapRoot = mapRoot;

        _prefabs       = prefabs;
        _enemyDataTable = enemyDataTable;

        _objSelectEvents = objSelectEvents;

        if (_baseColliderObj == null)
        {
            _baseColliderObj = new GameObject("baseCollider(EditorMapController)");
            _baseColliderObj.transform.SetParent(mapRoot);

            for (int x = 0 ; x < MapDef.MAX_SIZE.x ; ++x)
            {
                for (int z = 0 ; z < MapDef.MAX_SIZE.z ; ++z)
                {
                    BoxCollider c = _baseColliderObj.AddComponent<BoxCollider>();
                    c.center = objectPosToColliderCenter(MapUtility.indexToPos(new IntVector3(x, -1, z)));
                    c.size = MapDef.MINIMUM_BOX_SIZE;
                }
            }
        }
    }

    //------------------------------------------------------------
    // 更新
    /**
     * @param none
     * @return none
     */
    public void update()
    {
        _minIndex = new IntVector3(this.mapLengthX, this.mapLengthY, this.mapLengthZ);
        _maxIndex = new IntVector3(0, 0, 0);

        IntVector3      index;
        for (index = new IntVector3();index.x < mapLengthX;index.x++)
        {
            for (index.y = 0;index.y < mapLengthY;index.y++)
            {
                for (index.z = 0;index.z < mapLengthZ;index.z++)
                {
                    if (!isValidIndex(index))
                    {
                        continue;
                    }

                    if (!isExistIndex(index))
                    {
                        continue;
                    }

                    _minIndex = IntVector3.min(_minIndex, index);
                    _maxIndex = IntVector3.max(_maxIndex, index);

                    var mapObjInfo = getMapObjectInfo(index);
                    if (mapObjInfo == null)
                    {
                        continue;
                    }
                    mapObjInfo.update();
                }
            }
        }
    }

    //------------------------------------------------------------
    // 描画用データの作成
    /**
     * @param mapResource : マップで使用するData
     * @return none
     */
    public void createRendererDatas(MapResourceData mapResource, BlockCommonDataTable blockCommonDataTable)
    {
        MapResourceData tmpMapResource = null;
        if(loadResourceData(out tmpMapResource))
        {
            mapResource = tmpMapResource;
        }
        
        if(mapResource == null)
        {
            return;
        }
        if (mapResource == null)
        {
            return;
        }

        _blockCommonDataTableCache = blockCommonDataTable;
        if (blockCommonDataTable == null)
        {
            return;
        }

        destroyRendererDatas();

        for (int index = 0 ; index < mapResource.mapResources.Length ; ++index)
        {
            var pair = mapResource.mapResources[index];
            string key = pair.key;
            if (key == string.Empty)
            {
                continue;
            }
            MapResourceData.ResourceInfo    resourceInfo    = pair.value;
            BlockCommonDataTable.BlockCommonData commonData = blockCommonDataTable.getData(Array.IndexOf(MapResourceData.MAP_RESOURCE_TYPE_TABLE, key));
            _rendererDatas[key] = createRendererData(key, loadPrefab(resourceInfo.prefabPath), loadPrefab(resourceInfo.attachPrefabPath), commonData.blockProperty, BlockShapeData.createBoxShape(commonData.size));
        }

        for (int index = 0 ; index < StatueDataTable.STATUE_RESOURCE_TYPE_TABLE.Length ; ++index)
        {
            var statureResource = StatueDataTable.STATUE_RESOURCE_TYPE_TABLE[index];
            if (_rendererDatas.Contains(statureResource))
            {
                continue;
            }
            _rendererDatas.Add(statureResource, null);
        }
    }

    //------------------------------------------------------------
    // 描画用データの作成
    /**
     * @param resourceType      : リソースタイプ
     * @param prefab            : プレハブ(デフォルトではnullでスタチュー用)
     * @param attachPrefab      : 結合プレハブ(デフォルトではnullでスタチュー用)
     * @param blockProperty     : ブロック特性
     * @param shaderData        : 形状データ
     * @return 描画用データ
     */
    public RendererData createRendererData(
            string resourceType,
            GameObject prefab,
            GameObject attachPrefab,
            Bit32 blockProperty,
            BlockShapeData.BoolArray2D[] shapeData)
    {
        RendererData rendererData = new RendererData();

        ResourceInfo   resourceInfo      = new ResourceInfo();
        resourceInfo.blockProperty = blockProperty;
        resourceInfo.shapeData     = shapeData;
        resourceInfo.prefab        = prefab;
        resourceInfo.attachPrefab = attachPrefab;

        var rendererObj = new GameObject();
        if (_mapRoot != null)
        {
            rendererObj.transform.parent = _mapRoot.transform;
        }
        rendererObj.name = "(System)BatchingRenderer:" + resourceType;    //断固TagやLayerにフォルダ構造を持たせて解決しない…
        
        var renderer    = rendererObj.AddComponent<MeshBatchingRenderer>();

        if (prefab == null)
        {
            return rendererData;
        }
        var spriteRenderer = prefab.GetComponentInChildren<Renderer>();
        if (spriteRenderer == null)
        {
            return rendererData;
        }
        var meshRenderer = prefab.GetComponentInChildren<MeshFilter>();
        if (meshRenderer == null)
        {
            return rendererData;
        }

        var materials = spriteRenderer.sharedMaterials.Clone() as Material[];
        if (materials == null)
        {
            return rendererData;
        }
        for (int index = 0;index < materials.Length;++index)
        {
            materials[index] = UnityEngine.Object.Instantiate<Material>(materials[index]);
        }

        Vector3   mapPos = MapUtility.indexToPos(MapDef.MAX_SIZE);

        Bounds    bounds = new Bounds(mapPos * 0.5f, mapPos + MapDef.MINIMUM_BOX_SIZE);
        renderer.init(0, bounds, new Camera[]{Camera.main}, materials, meshRenderer.sharedMesh);

        renderer.useLightProbes = false;

        rendererData.resourceInfo    = resourceInfo;
        rendererData.batchingRenderer = renderer;
        rendererData.meshCount = 0;

        return rendererData;
    }

    //------------------------------------------------------------
    // アイテムの生成
    /**
     * @param objInfo : オブジェクト情報
     * @param itemType : アイテム種類
     * @return none
     */
    public void createItem(AbstractMapObjectInfo objInfo, ItemTypedef.TYPE itemType)
    {
        if (objInfo == null)
        {
            return;
        }
        if (!objInfo.isParent)
        {
            return;
        }

        if (objInfo.itemType == itemType)
        {
            return;
        }

        if (objInfo.itemIcon != null)
        {
            GameObject.Destroy(objInfo.itemIcon);
        }

        if ((itemType != global::ItemTypedef.TYPE.INVALID) && (MapEditorScene.ITEM_PREFAB_TABLE != null) && MapEditorScene.ITEM_PREFAB_TABLE.ContainsKey(itemType))
        {
            var iconObj = new GameObject();
            if (iconObj != null)
            {
                iconObj.transform.position = objInfo.position;

                objInfo.itemIcon = iconObj;

                GameObject itemPrefab = MapEditorScene.ITEM_PREFAB_TABLE[itemType] as GameObject;
                if (itemPrefab != null)
                {
                    GameObject iconPlaneObj = GameObject.Instantiate(itemPrefab) as GameObject;
                    if (iconPlaneObj != null)
                    {
                        iconPlaneObj.transform.parent = iconObj.transform;
                    }
                }
            }
        }

        //----------
        // アイテム有無の変化
        bool    isItemBeforeInvalid = (objInfo.itemType     == global::ItemTypedef.TYPE.INVALID);
        bool    isItemAfterInvalid  = (itemType == global::ItemTypedef.TYPE.INVALID);

        objInfo.itemType = itemType;

        if (isItemBeforeInvalid == isItemAfterInvalid)
        {
            return;
        }

        //----------
        // シェーダーの変更
        InstantiateObjectInfo   instantiateInfo = objInfo as InstantiateObjectInfo;
        if (instantiateInfo == null)
        {
            return;
        }

        if (isItemAfterInvalid)
        {
            instantiateInfo.resetShaderPloperty();
        }
        else
        {
            instantiateInfo.setAllMaterialAlphaColor(0.5f);
        }


    }

    //------------------------------------------------------------
    // MapObjectInfoの作成
    /**
     * @param index : インデックス
     * @param mapObject : マップオブジェクト
     * @return 作成したMapObjectInfo
     */
    public AbstractMapObjectInfo createMapObjectInfo(IntVector3 index, MapData.MapObject mapObject)
    {
        if (mapObject == null)
        {
            return null;
        }
        if (!mapObject._isParent)
        {
            return null;
        }

        string                      resourceType    = mapObject.resourceType;

        MapEditorUI.PALLET_ID   palletId        = MapEditorUI.resourceTypeToPalletId(resourceType);
        if (mapObject._isRandom)
        {
            palletId = MapEditorUI.normalPalletToRandomPallet(palletId);
        }

        if(palletId == MapEditorUI.PALLET_ID.INVALID)
        {
            palletId = MapEditorUI.attatchResourceTypeToPalletId(resourceType);
            if(palletId == MapEditorUI.PALLET_ID.INVALID)
            {
                if(mapObject._itemType == ItemTypedef.TYPE.INVALID)
                {
                    return null;
                }

                palletId = MapEditorUI.PALLET_ID.ITEM_BOX;
            }
            _resourceType = mapObject.resourceType;
        }
        
        MapDef.DIR              dir             = mapObject._direction;

        AbstractMapObjectInfo   reValue         = _factory.create((int)palletId, index, dir);
        _resourceType = string.Empty;
        if (reValue == null)
        {
            return null;
        }

        reValue.palletId   = palletId;
        createItem(reValue, mapObject._itemType);

        reValue.onCreateFromMapObject(mapObject);

        return (reValue);
    }

    //------------------------------------------------------------
    // リソースを観点に削除
    public void removeByResourceType(string resourceType)
    {
        if (_mapPlacementDatas == null)
        {
            return;
        }

        var index = IntVector3.ZERO;
        for (index.x = 0; index.x < this.mapLengthX; ++index.x)
        {
            for (index.y = 0; index.y < this.mapLengthY; ++index.y)
            {
                for (index.z = 0; index.z < this.mapLengthZ; ++index.z)
                {
                    AbstractMapObjectInfo info = getMapObjectInfo(index);
                    if (info == null)
                    {
                        continue;
                    }

                    if (info.resourceType != resourceType)
                    {
                        continue;
                    }

                    destroyMapObject(index);
                }
            }
        }
    }

    //------------------------------------------------------------
    // 対象の座標から削除
    /**
     * @param index : 削除する座標
     * @return none
     */
    public void destroyMapObject(IntVector3 index)
    {
        if (!isValidIndex(index))
        {
            return;
        }

        if (!isExistIndex(index))
        {
            return;
        }

        var mapObjInfo = getMapObjectInfo(index);

        /* 破棄前に処理を行わなければならない処理. */
        _factory.destroy((int)mapObjInfo.palletId, mapObjInfo);

        if (mapObjInfo.collider != null)
        {
            mapObjInfo.collider.enabled = false;
            GameObject.Destroy(mapObjInfo.collider);
            mapObjInfo.collider = null;
        }

        var families = mapObjInfo.families;
        if (!mapObjInfo.isExistObject)
        {
            return;
        }

        mapObjInfo.clear();
        if (!mapObjInfo.isParent)
        {
            return;
        }

        if (families == null)
        {
            return;
        }
        for (int index2 = 0 ; index2 < families.Length ; ++index2)
        {
            destroyMapObject(families[index2]);
        }
    }

    //------------------------------------------------------------
    // 移動
    /**
     * @param src : 移動対象のインデックス群
     * @param dst : 移動先のインデックス群
     * @return なし
     */
    public void moveMapObjects(IntVector3[] srcs, IntVector3[] dsts)
    {
        IntVector3[] moves = new IntVector3[srcs.Length];
        for (int index = 0 ; index < dsts.Length ; ++index)
        {
            moves[index] = dsts[index] - srcs[index];
        }
        AbstractMapObjectInfo[] infoTemp = new AbstractMapObjectInfo[srcs.Length];
        for (int index = 0 ; index < dsts.Length ; ++index)
        {
            IntVector3 index2 = srcs[index];
            infoTemp[index] = _mapPlacementDatas[index2.x, index2.y, index2.z];
            _mapPlacementDatas[index2.x, index2.y, index2.z] = null;
        }
        for (int index = 0 ; index < dsts.Length ; ++index)
        {
            IntVector3 index2 = dsts[index];
            if (isExistIndex(index2))
            {
                infoTemp[index].clear();
            }
            else
            {
                setMapObjectInfo(index2, infoTemp[index]);
                var info = getMapObjectInfo(index2);
                if (info == null)
                {
                    continue;
                }
                if (info.families == null)
                {
                    continue;
                }
                for (int index3 = 0 ; index3 < info.families.Length ; ++index3)
                {
                    info.families[index3] += moves[index];
                }

                info.collider.center = objectPosToColliderCenter(MapUtility.indexToPos(index2));
            }
        }
    }

    //------------------------------------------------------------
    // 座標に対して対象の移動
    /**
     * @param src : 移動対象のインデックス
     * @param dst : 移動先のインデックス
     * @return none
     */
    public void moveMapObject(IntVector3 src, IntVector3 dst)
    {
        if (src == dst)
        {
            return;
        }

        IntVector3  move    = dst - src;

        setMapObjectInfo(dst, _mapPlacementDatas[src.x, src.y, src.z]);
        _mapPlacementDatas[src.x, src.y, src.z] = null;

        var info = getMapObjectInfo(dst);

        for (int index = 0 ; index < info.families.Length ; ++index)
        {
            info.families[index] += move;
        }

        info.collider.center = objectPosToColliderCenter(MapUtility.indexToPos(dst));
    }

    //------------------------------------------------------------
    // 回転可能か
    /**
     * @param index : 回転対象のインデックス
     * @param dir   : 回転方向
     * @return 回転可能かどうか
     */
    public bool isValidRotation(IntVector3 index, MapDef.DIR dir)
    {
        var info = getMapObjectInfo(index);
        if (info == null)
        {
            return false;
        }

        if (!info.isParent)
        {
            return isValidRotation(info.families[0], dir);
        }

        int rotation = (int)dir - (int)info.mapObjParams.direction;

        for (int familyIndex = 0;familyIndex < info.families.Length;++familyIndex)
        {
            IntVector3   tempIndex    = info.families[familyIndex];

            IntVector3   rotatedIndex = IntVector3.rotateAroundY90(index, tempIndex, rotation);
            if (!isValidIndex(rotatedIndex))
            {
                return false;
            }

            var infoTemp = getMapObjectInfo(rotatedIndex);
            if (infoTemp == null)
            {
                continue;
            }

            if (!infoTemp.isParent)
            {
                infoTemp = getMapObjectInfo(infoTemp.families[0]);
            }

            if (infoTemp != info)
            {
                return false;
            }
        }

        return true;
    }

    //------------------------------------------------------------
    // 座標に対して対象の回転
    /**
     * @param index : 回転対象のインデックス
     * @param dir   : 回転方向
     * @return なし
     */
    public void rotationObject(IntVector3 index, MapDef.DIR dir)
    {
        var info = getMapObjectInfo(index);
        if (info == null)
        {
            return;
        }

        if (!info.isParent)
        {
            rotationObject(info.families[0], dir);
            return;
        }



        int rotation = (int)dir - (int)info.mapObjParams.direction;

        IntVector3[] newIndices = new IntVector3[info.families.Length];
        for (int familyIndex = 0 ; familyIndex < info.families.Length ; ++familyIndex)
        {
            IntVector3 tempIndex = info.families[familyIndex];

            IntVector3 rotatedIndex = IntVector3.rotateAroundY90(index, tempIndex, rotation);
            newIndices[familyIndex] = rotatedIndex;
        }

        moveMapObjects(info.families, newIndices);
        info.families = newIndices;

        for (int familyIndex = 0 ; familyIndex < info.families.Length ; ++familyIndex)
        {
            IntVector3 tempIndex = info.families[familyIndex];

            var infoTemp = getMapObjectInfo(tempIndex);
            infoTemp.families[0] = index;
        }

        info.mapObjParams.direction = dir;
        float angle = MapDef.getAngle(dir);
        info.rotation = Quaternion.AngleAxis(angle, Vector3.up);
    }

    //------------------------------------------------------------
    // 存在する座標インデックス群取得
    /**
     * @param none
     * @return インデックス群
     */
    public IntVector3[] getAllIndex()
    {
        List<IntVector3>    indexes = new List<IntVector3>();

        for (int xIndex = 0;xIndex < this.mapLengthX;++xIndex)
        {
            for (int yIndex = 0;yIndex < this.mapLengthY;++yIndex)
            {
                for (int zIndex = 0;zIndex < this.mapLengthZ;++zIndex)
                {
                    if (!isExistIndex(xIndex, yIndex, zIndex))
                    {
                        continue;
                    }
                    indexes.Add(new IntVector3(xIndex, yIndex, zIndex));
                }
            }
        }

        return indexes.ToArray();
    }

    //------------------------------------------------------------
    // MapObjectInfoの追加
    /**
     * @param palletId : パレットID
     * @param index   : パレットで設定された、指定する座標 
     * @param dir     : ブロックの方向
     * @return 追加したMapObjectInfo
     */
    public AbstractMapObjectInfo addMapObjectInfo(MapEditorUI.PALLET_ID palletId, IntVector3 index, MapDef.DIR dir)
    {
        AbstractMapObjectInfo   reValue = _factory.create((int)palletId, index, dir);
        _resourceType = string.Empty;
        if (reValue == null)
        {
            return null;
        }

        reValue.palletId = palletId;

        setMapObjectInfo(index, reValue);

        return reValue;
    }

    //------------------------------------------------------------
    // クリアエリア追加
    /**
     * @param index1 : 始点
     * @param index2 : 終点
     * @param taype  : エリアの種類
     * @return エリア番号
     */
    public int addArea(IntVector3 index1, IntVector3 index2, MapEditorArea.TYPE type)
    {
        if (_prefabs.area == null)
        {
            return (-1);
        }
        if (!isEnableAreaAdditive)
        {
            return (-1);
        }
        if (!isValidIndex(index1) || !isValidIndex(index2))
        {
            return (-1);
        }
        if (_areas.Length <= _areaCount)
        {
            return (-1);
        }

        int index = -1;
        for (int areaIndex = 0 ; areaIndex < _areas.Length ; ++areaIndex)
        {
            if (_areas[areaIndex] != null)
            {
                continue;
            }
            index = areaIndex;
            break;
        }
        if (index == -1)
        {
            return index;
        }

        GameObject  areaObj = GameObject.Instantiate(_prefabs.area) as GameObject;
        if (areaObj == null)
        {
            return index;
        }
        areaObj.transform.SetParent(this.mapRoot, false);

        MapEditorArea   area = areaObj.GetComponent<MapEditorArea>();
        if (area == null)
        {
            return index;
        }

        IntVector3 min = IntVector3.min(index1, index2);
        IntVector3 max = IntVector3.max(index1, index2);
        if (!isValidIndex(min) || !isValidIndex(max))
        {
            return index;
        }

        var selectEvents = _objSelectEvents;
        selectEvents.onSelect = onSelectArea;
        area.init(selectEvents, rmArea, index, min, max - min, type);
        area.gameObject.SetActive(_dispAreas);
        area.setColliderActive(_areaColEnable);

        _areas[index] = area;

        ++_areaCount;

        return index;
    }

    //------------------------------------------------------------
    // クリアエリアの取得
    /**
     * @param areaIndex : 取得したい要素
     * @return 取得できたエリア
     */
    public MapEditorArea getArea(int areaIndex)
    {
        if (_areaCount <= 0)
        {
            return null;
        }
        if (0 > areaIndex)
        {
            return null;
        }
        if (areaIndex >= _areas.Length)
        {
            return null;
        }

        return _areas[areaIndex];
    }

    //------------------------------------------------------------
    // クリアエリアの削除
    /**
     * @param areaIndex : 削除したい要素
     * @return none
     */
    public void rmArea(int areaIndex)
    {
        var area = getArea(areaIndex);
        if (area == null)
        {
            return;
        }
        area.gameObject.SetActive(false);
        GameObject.Destroy(area.gameObject);
        area = null;

        _areas[areaIndex] = null;

        --_areaCount;
    }

    //------------------------------------------------------------
    // クリアエリアの表示/非表示の切り替え
    /**
     * @param disp : 表示するか
     * @return none
     */
    public void setDispArea(bool disp)
    {
        if (_dispAreas == disp)
        {
            return;
        }

        for (int index = 0; index < _areas.Length ; ++index)
        {
            var area = _areas[index];
            if (area == null)
            {
                continue;
            }

            area.gameObject.SetActive(disp);
        }

        _dispAreas = disp;
    }

    //------------------------------------------------------------
    // クリアエリアのコライダー有効化/無効化
    /**
     * @param enable : 有効化するか
     * @return none
     */
    public void setAreaColEnable(bool enable)
    {
        if (_areaColEnable == enable)
        {
            return;
        }

        for (int index = 0; index < _areas.Length ; ++index)
        {
            var area = _areas[index];
            if (area == null)
            {
                continue;
            }

            area.setColliderActive(enable);
        }

        _areaColEnable = enable;
    }

    public void setBaseColliderActive(bool active)
    {
        if ((_baseColliderObj == null) || _baseColliderObj.activeSelf == active)
        {
            return;
        }
        _baseColliderObj.SetActive(active);
    }

    //------------------------------------------------------------
    // カメラ案内現点追加
    /**
     * @param index : 設置位置
     * @return カメラの案内地点番号
     */
    public int addCamTarget(IntVector3 index)
    {
        if (!isEnableCamTargetAdditive)
        {
            return (-1);
        }
        if (!isValidIndex(index))
        {
            return (-1);
        }
        if (_camTargets.Length <= _camTargetCount)
        {
            return (-1);
        }

        for (int camIndex = 0 ; camIndex < _camTargets.Length ; ++camIndex)
        {
            var camTargetTemp = _camTargets[camIndex];
            if (camTargetTemp == null)
            {
                continue;
            }
            if (camTargetTemp.mapIndex == index)
            {
                return (camIndex);
            }
        }

        int nullIndex = -1;
        for (int camIndex = 0 ; camIndex < _camTargets.Length ; ++camIndex)
        {
            if (_camTargets[camIndex] != null)
            {
                continue;
            }
            nullIndex = camIndex;
            break;
        }
        if (nullIndex == -1)
        {
            return (nullIndex);
        }

        GameObject  obj = GameObject.Instantiate(_prefabs.camTarget) as GameObject;
        if (obj == null)
        {
            return (nullIndex);
        }
        obj.transform.SetParent(this.mapRoot, false);

        MapEditorCameraTarget   camTarget = obj.GetComponent<MapEditorCameraTarget>();
        if (camTarget == null)
        {
            return (nullIndex);
        }
        camTarget.init(_objSelectEvents, rmCamTarget, nullIndex, index);
        camTarget.gameObject.SetActive(_dispCamTargets);

        _camTargets[nullIndex] = camTarget;

        ++_camTargetCount;

        for (int camIndex = 0 ; camIndex < _camTargets.Length ; ++camIndex)
        {
            var camTargetTemp = _camTargets[camIndex];
            if (camTargetTemp == null)
            {
                continue;
            }

            camTargetTemp.resetAnim();
        }

        return (nullIndex);
    }

    //------------------------------------------------------------
    // カメラの案内地点取得
    /**
     * @param camIndex : カメラの案内地点
     * @return カメラの案内地点
     */
    public MapEditorCameraTarget getCamTarget(int camIndex)
    {
        if (_camTargetCount <= 0)
        {
            return (null);
        }
        if (0 > camIndex)
        {
            return (null);
        }
        if (camIndex >= _camTargets.Length)
        {
            return (null);
        }

        return (_camTargets[camIndex]);
    }

    //------------------------------------------------------------
    // カメラ案内地点削除
    /**
     * @param camIndex : 削除したいカメラ
     * @return none
     */
    public void rmCamTarget(int camIndex)
    {
        var camTarget = getCamTarget(camIndex);
        if (camTarget == null)
        {
            return;
        }
        camTarget.gameObject.SetActive(false);
        GameObject.Destroy(camTarget.gameObject);
        camTarget = null;

        _camTargets[camIndex] = null;

        --_camTargetCount;
    }

    //------------------------------------------------------------
    // カメラ案内地点の表示/非表示の切り替え
    /**
     * @param disp : 表示するか
     * @return none
     */
    public void setDispCamTargets(bool disp)
    {
        if (_dispCamTargets == disp)
        {
            return;
        }

        for (int index = 0; index < _camTargets.Length ; ++index)
        {
            var camTarget = _camTargets[index];
            if (camTarget == null)
            {
                continue;
            }

            camTarget.gameObject.SetActive(disp);
        }

        _dispCamTargets = disp;
    }

    //------------------------------------------------------------
    // カメラ案内地点のコライダー有効化/無効化
    /**
     * @param enable : 有効化するか
     * @return none
     */
    public void setCamTargetsColEnable(bool enable)
    {
        if (_camTargetColEnable == enable)
        {
            return;
        }

        for (int index = 0; index < _camTargets.Length ; ++index)
        {
            var camTarget = _camTargets[index];
            if (camTarget == null)
            {
                continue;
            }

            camTarget.setColliderActive(enable);
        }

        _camTargetColEnable = enable;
    }

    //------------------------------------------------------------
    // スクリーン座標からのレイキャスト
    /**
     * @param screenPoint : スクリーン座標
     * @param hit         : 衝突データ
     * @param index       : 取得したインデックス
     * @return 衝突したかどうか
     */
    public bool raycastOfScreenPoint(Vector2 screenPoint, out RaycastHit hit, out IntVector3 index)
    {

       var ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out hit))
        {
            Vector3 pos;
            BoxCollider box = hit.collider as BoxCollider;
            if (box != null)
            {
                pos = colliderCenterToObjectPos(box.center);
                index = MapUtility.posToIndex(pos);

                return true;
            }

            SphereCollider sphere = hit.collider as SphereCollider;
            if (sphere != null)
            {
                pos = colliderCenterToObjectPos(sphere.transform.position + sphere.center);
                index = MapUtility.posToIndex(pos);

                return true;
            }
        }

        index = MapDef.INVALID_INDEX;
        return false;
    }
    
    //------------------------------------------------------------
    // マップデータのセーブ
    /**
     * @param filePath        : 保存場所
     * @param assetBundleName : アセットバンドル名
     * @param mapItemDataId   : マップアイテムデータID
     * @return none
     */
    public void save(string filePath, string assetBundleName, string mapItemDataId)
    {
        // A data file's bundle is the data folder that holds it, so filePath places the map and
        // assetBundleName is not kept in the map data.
        System.IO.File.WriteAllText(filePath, JsonUtility.ToJson(createMapData(mapItemDataId), true));
    }


    //------------------------------------------------------------
    // MapDataをMapに再反映
    /**
     * @param none
     * @return none
     */
    public void recreateMap()
    {
        MapResourceData tempData = null;
        if (loadResourceData(out tempData))
        {
            updateRendererData(tempData, _blockCommonDataTableCache);
        }

        IntVector3  tempIndex;
        for (tempIndex = new IntVector3(); tempIndex.x < mapLengthX; tempIndex.x++)
        {
            for (tempIndex.y = 0; tempIndex.y < mapLengthY; tempIndex.y++)
            {
                for (tempIndex.z = 0; tempIndex.z < mapLengthZ; tempIndex.z++)
                {
                    if (!isValidIndex(tempIndex))
                    {
                        continue;
                    }

                    if (!isExistIndex(tempIndex))
                    {
                        continue;
                    }

                    var curInfo = getMapObjectInfo(tempIndex);
                    if (!curInfo.isParent)
                    {
                        continue;
                    }

                    var curPalletId = curInfo.palletId;
                    if (curPalletId == MapEditorUI.PALLET_ID.INVALID)
                    {
                        continue;
                    }

                    var curItemType     = curInfo.itemType;
                    var curMapObjParams = curInfo.mapObjParams;
                    _resourceType = curInfo.resourceType;
                    destroyMapObject(tempIndex);
                    if (string.IsNullOrEmpty(_resourceType) && curItemType == ItemTypedef.TYPE.INVALID)
                    {
                        continue;
                    }

                    curInfo = addMapObjectInfo(curPalletId, tempIndex, curMapObjParams.direction);
                    if (curInfo == null)
                    {
                        continue;
                    }
                    _resourceType = string.Empty;
                    createItem(curInfo, curItemType);

                    curInfo.mapObjParams = curMapObjParams;
                    if (curPalletId == MapEditorUI.PALLET_ID.ENEMY)
                    {
                        var tempEnemyModel = _enemyDataTable.findByName(curMapObjParams.enemyName);
                        if (tempEnemyModel != null)
                        {
                            curInfo.changeModel(tempEnemyModel.modelPackName, tempEnemyModel.modelFileName);
                        }
                    }
                }
            }
        }
    }

    //------------------------------------------------------------
    // Shadeのデータをファイルに出力
    /**
     * @param filePath  : 保存先ファイルパス
     * @return none
     */

    public void outputShapeData(string filePath)
    {
        System.IO.File.WriteAllText(filePath, JsonUtility.ToJson(createShapeData(), true));
    }

    //------------------------------------------------------------
    // ステチューデータの差し変え
    /**
     * @return none
     */
    public void setStatueData(string resourceType, StatueDataTable.StatueData statueData, GameObject prefab)
    {
        if (!_rendererDatas.Contains(resourceType))
        {
            return;
        }

        var oldRenderer = getBatchingRenderer(resourceType);
        if (oldRenderer != null)
        {
            GameObject.Destroy(oldRenderer.gameObject);
        }

        _rendererDatas[resourceType] = createRendererData(resourceType, prefab, null, statueData.blockProperty, statueData.blockShapeData.shapeDatas);

        if (_statueNames.ContainsKey(resourceType))
        {
            _statueNames[resourceType] = statueData.statueName;
        }
        else
        {
            _statueNames.Add(resourceType, statueData.statueName);
        }
    }

    //------------------------------------------------------------
    // レスポンスのパスを登録
    /**
     * @param resourcePath  : 保存先ファイルパス
     * @return none
     */
    public void registerResourcePath(string resourcePath)
    {
        _mapResourcePath = resourcePath;
    }

    //------------------------------------------------------------
    // レスポンスのパスを解除
    /**
     * @return none
     */
    public void unregisterResourcePath()
    {
        _mapResourcePath = string.Empty;
    }

    //------------------------------------------------------------
    // マップオブジェクトを開放
    /**
     * @param none
     * @return none
     */
    public void destroyMap()
    {
        if (_mapPlacementDatas != null)
        {
            foreach (AbstractMapObjectInfo info in _mapPlacementDatas)
            {
                if (info == null)
                {
                    continue;
                }
                info.clear();
            }

            _mapPlacementDatas = null;
        }

        _playerStartPointCount      = 0;/* プレーヤースポーン数 */
        _enemyStartPointCount       = 0;/* 敵スポーン数 */
        _bossStartPoint = null;
        _goalPoint = null;
        _escortTargetStartPointCount = 0;/* エスコートターゲットスポーン数 */

        for (var index = 0 ; index < _areas.Length ; index++)
        {
            rmArea(index);
        }

        for (var index = 0 ; index < _camTargets.Length ; index++)
        {
            rmCamTarget(index);
        }
    }

    //----------------------------------------
    // ファクトリーにブロック生成関数を登録
    //----------------------------------------
    public void registerBlockFunc(MapEditorUI.PALLET_ID palletId, string resourceType, GameObject prefab)
    {
        _factory.registerFunc(
            (int)palletId,
            (IntVector3 index, MapDef.DIR dir) => {
                return createBlock(index, resourceType, dir, prefab);
            },
            null
        );
    }

    //----------------------------------------
    // ファクトリーに移動床生成関数を登録
    //----------------------------------------
    public void registerMoveFloorFunc(MapEditorUI.PALLET_ID palletId, GameObject prefab)
    {
        _factory.registerFunc(
            (int)palletId,
            (IntVector3 index, MapDef.DIR dir) => {
                return createMoveFloor(index, dir, prefab);
            },
            null
        );
    }

    //----------------------------------------
    // ファクトリーにランダムブロック生成関数を登録
    //----------------------------------------
    public void registerRandomBlockFunc(MapEditorUI.PALLET_ID palletId, GameObject prefab)
    {
        _factory.registerFunc(
            (int)palletId,
            (IntVector3 index, MapDef.DIR dir) => {
                return createRandomBlock(index, MapEditorUI.palletIdToResourceType(palletId), prefab);
            },
            null
        );
    }

    //----------------------------------------
    // ファクトリーにプレーヤースタート地点登録関数を登録
    //----------------------------------------
    public void registerPlayerStartPointFunc(MapEditorUI.PALLET_ID palletId)
    {
        _factory.registerFunc(
            (int)palletId,
            (IntVector3 index, MapDef.DIR dir) => {
                return createPlayerStartPoint(index, dir);
            },
            (AbstractMapObjectInfo mapObjectInfo) => {
                if (!mapObjectInfo.isParent) {
                    return;
                }

                int index = 0;
                for (; index < _playerStartPointCount ; ++index)
                {
                    if (_playerStartPoints[index] == mapObjectInfo)
                    {
                        break;
                    }
                }

                --_playerStartPointCount;
                for (int calcIndex = index ; calcIndex < _playerStartPointCount ; ++calcIndex)
                {
                    _playerStartPoints[calcIndex] = _playerStartPoints[calcIndex + 1];
                    if (_playerStartPoints[calcIndex] == null)
                    {
                        break;
                    }

                    InstantiateObjectInfo   instantiateInfo = _playerStartPoints[calcIndex] as InstantiateObjectInfo;
                    if (instantiateInfo == null)
                    {
                        continue;
                    }

                    TextMesh    text    = instantiateInfo.obj.GetComponentInChildren<TextMesh>();
                    if (text != null)
                    {
                        text.text = startPointIdxToPlayerNumber(calcIndex) + PLAYER_NUMBER_SUFFIX;
                    }
                }
            }
        );
    }

    //----------------------------------------
    // ファクトリーに敵スタート地点登録関数を登録
    //----------------------------------------
    public void registerEnemyStartPointFunc(MapEditorUI.PALLET_ID palletId, string enemyName)
    {
        _factory.registerFunc(
            (int)palletId,
            (IntVector3 index, MapDef.DIR dir) => {
                return createEnemyStartPoint(index, dir, enemyName);
            },
            (AbstractMapObjectInfo mapObjectInfo) => {
                if (!mapObjectInfo.isParent)
                {
                    return;
                }

                int index = 0;
                for (; index < _enemyStartPointCount ; ++index)
                {
                    if (_enemyStartPoints[index] == mapObjectInfo)
                    {
                        break;
                    }
                }

                --_enemyStartPointCount;
                for (int calcIndex = index; calcIndex < _enemyStartPointCount; ++calcIndex)
                {
                    _enemyStartPoints[calcIndex] = _enemyStartPoints[calcIndex + 1];
                }
            }
        );
    }

    //----------------------------------------
    // ファクトリーにボス登録関数を登録
    //----------------------------------------
    public void registerBossStartPointFunc(MapEditorUI.PALLET_ID palletId)
    {
        _factory.registerFunc(
            (int)palletId,
            (IntVector3 index, MapDef.DIR dir) => {
                return createBossStartPoint(index, dir);
            },
            (AbstractMapObjectInfo mapObjectInfo) => {
                if (!mapObjectInfo.isParent) {
                    return;
                }
                _bossStartPoint = null;
            }
        );
    }

    //----------------------------------------
    // ファクトリーにゴール登録関数を登録
    //----------------------------------------
    public void registerGoalPointFunc(MapEditorUI.PALLET_ID palletId)
    {
        _factory.registerFunc(
            (int)palletId,
            (IntVector3 index, MapDef.DIR dir) => {
                return createGoalPoint(index);
            },
            (AbstractMapObjectInfo mapObjectInfo) => {
                if (!mapObjectInfo.isParent) {
                    return;
                }
                _goalPoint = null;
            }
        );
    }

    //----------------------------------------
    // ファクトリーにエスコートターゲット出現登録関数を登録
    //----------------------------------------
    public void registerEscortTargetPointFunc(MapEditorUI.PALLET_ID palletId)
    {
        _factory.registerFunc(
            (int)palletId,
            (IntVector3 index, MapDef.DIR dir) => {
                return createEscortTargetPoint(index, dir);
            },
            (AbstractMapObjectInfo mapObjectInfo) => {
                if (!mapObjectInfo.isParent) {
                    return;
                }

                int index = 0;
                for (; index < _escortTargetStartPointCount ; ++index)
                {
                    if (_escortTargetStartPoints[index] == mapObjectInfo)
                    {
                        break;
                    }
                }

                --_escortTargetStartPointCount;
                for (int calcIndex = index ; calcIndex < _escortTargetStartPointCount ; ++calcIndex)
                {
                    _escortTargetStartPoints[calcIndex] = _escortTargetStartPoints[calcIndex + 1];
                }
            }
        );
    }

    //----------------------------------------
    // ファクトリーにアイテム設置登録関数を登録
    //----------------------------------------
    public void registerItemBoxFunc(MapEditorUI.PALLET_ID palletId)
    {
        _factory.registerFunc(
            (int)palletId,
            (IntVector3 index, MapDef.DIR dir) => {
                return createItemBox(index, dir);
            },
            null
        );
    }

    //----------------------------------------
    // ファクトリーにアタッチ登録関数を登録
    //----------------------------------------
    public void registerAttachBlockFunc(MapEditorUI.PALLET_ID palletId, string[] resourceTypes, GameObject prefab, GameObject attachPrefab)
    {
        _factory.registerFunc(
            (int)palletId,
            (IntVector3 index, MapDef.DIR dir) => {
                return createAttachObject(index, resourceTypes, dir, prefab, attachPrefab);
            },
            null
        );
    }

    //----------------------------------------
    // 描画用データの更新
    //----------------------------------------
    private void updateRendererData(MapResourceData mapResource, BlockCommonDataTable blockCommonDataTable)
    {
        createRendererDatas(mapResource, blockCommonDataTable);
    }

    //----------------------------------------
    // MapObjectInfoの要素番号を設定
    //----------------------------------------
    private void setMapObjectInfo(int xIndex, int yIndex, int zIndex, AbstractMapObjectInfo mapObjectInfo)
    {
        _mapPlacementDatas[xIndex, yIndex, zIndex] = mapObjectInfo;
    }

    //----------------------------------------
    // MapObjectInfoの要素番号を設定
    //----------------------------------------
    private void setMapObjectInfo(IntVector3 index, AbstractMapObjectInfo mapObjectInfo)
    {
        setMapObjectInfo(index.x, index.y, index.z, mapObjectInfo);
    }

    //----------------------------------------
    // ブロック生成
    //----------------------------------------
    private AbstractMapObjectInfo createBlock(IntVector3 index, string type, MapDef.DIR dir, GameObject prefab)
    {
        if (string.IsNullOrEmpty(type))
        {
            return null;
        }

        BlockShapeData.BoolArray2D[]  shapeData   = getMapResourceShapeDatas(type);
        if (!isValidIndex(index, shapeData))
        {
            return null;
        }
        if (isExistIndex(index, shapeData))
        {
            return null;
        }
        if (prefab == null)
        {
            return null;
        }

        InstantiateObjectInfo   reValue = new InstantiateObjectInfo();
        reValue.setupGameObject(prefab, mapRoot);
        reValue.position         = MapUtility.indexToPos(index);
        reValue.mapObjParams.direction = dir;
        reValue.rotation         = Quaternion.AngleAxis(MapDef.getAngle(dir), Vector3.up);
        reValue.blockProperty    = getBlockProperty(type);
        reValue.resourceType     = type;
        reValue.isParent         = true;
        reValue.collider = createMapObjectCollider(index);
        reValue.families = createChildren(reValue, index, shapeData);

        return reValue;
    }

    //----------------------------------------
    // ランダムブロック生成
    //----------------------------------------
    private AbstractMapObjectInfo createRandomBlock(IntVector3 index, string type, GameObject prefab)
    {
        var reValue = createBlock(index, type, MapDef.DIR.AXIS_Z_PLUS, prefab);
        if (reValue == null)
        {
            return null;
        }
        reValue.isRandom = true;

        return reValue;
    }

    //----------------------------------------
    // 移動床生成
    //----------------------------------------
    private AbstractMapObjectInfo createMoveFloor(IntVector3 index, MapDef.DIR dir, GameObject prefab)
    {
        if (prefab == null)
        {
            return null;
        }

        BlockShapeData.BoolArray2D[]  shapeData   = getMapResourceShapeDatas("MOVE_FLOOR");
        if (!isValidIndex(index, shapeData))
        {
            return null;
        }
        if (isExistIndex(index, shapeData))
        {
            return null;
        }

        MoveFloorObjectInfo   reValue = new MoveFloorObjectInfo();
        reValue.setupGameObject(prefab, mapRoot);
        reValue.setupMoveFloor();
        reValue.position         = MapUtility.indexToPos(index);
        reValue.mapObjParams.direction = dir;
        reValue.routeIconPrefab  = _prefabs.cone;
        reValue.rotation         = Quaternion.AngleAxis(MapDef.getAngle(dir), Vector3.up);
        reValue.blockProperty    = getBlockProperty("MOVE_FLOOR");
        reValue.resourceType     = "MOVE_FLOOR";
        reValue.isParent         = true;
        reValue.collider = createMapObjectCollider(index);
        reValue.families = createChildren(reValue, index, shapeData);


        reValue.addRoute();
        reValue.setRouteActive(false);

        return reValue;
    }

    //----------------------------------------
    // プレイヤースタート地点生成
    //----------------------------------------
    private AbstractMapObjectInfo createPlayerStartPoint(IntVector3 index, MapDef.DIR dir)
    {
        if (_playerStartPoints.Length <= _playerStartPointCount )
        {
            return null;
        }

        BlockShapeData.BoolArray2D[]  shapeData = BlockShapeData.createBoxShape(PLAYER_SIZE);
        if (!isValidIndex(index, shapeData))
        {
            return null;
        }
        if (isExistIndex(index, shapeData))
        {
            return null;
        }

        InstantiateObjectInfo   reValue = new InstantiateObjectInfo();
        reValue.setupGameObject(_prefabs.player, mapRoot);
        reValue.position = MapUtility.indexToPos(index);
        reValue.mapObjParams.direction = dir;
        reValue.rotation = Quaternion.AngleAxis(MapDef.getAngle(dir), Vector3.up);
        reValue.resourceType = string.Empty;
        reValue.palletId = MapEditorUI.PALLET_ID.PLAYER;
        reValue.isParent = true;
        reValue.collider = createMapObjectCollider(index);
        reValue.families = createChildren(reValue, index, shapeData);

        if (reValue.obj != null && _prefabs.playerNo != null)
        {
            var playerNo    = GameObject.Instantiate(_prefabs.playerNo) as GameObject;
            playerNo.transform.SetParent(reValue.obj.transform);
            playerNo.transform.localPosition = Vector3.zero;

            TextMesh    text    = playerNo.GetComponentInChildren<TextMesh>();
            if (text != null)
            {
                text.text = startPointIdxToPlayerNumber(_playerStartPointCount) + PLAYER_NUMBER_SUFFIX;
            }
        }

        _playerStartPoints[_playerStartPointCount] = reValue;
        ++_playerStartPointCount;

        return reValue;
    }

    //----------------------------------------
    // エネミースタート地点生成
    //----------------------------------------
    private AbstractMapObjectInfo createEnemyStartPoint(IntVector3 index, MapDef.DIR dir, string enemyName)
    {
        if (_enemyStartPoints.Length <= _enemyStartPointCount)
        {
            return null;
        }

        BlockShapeData.BoolArray2D[] shapeData = BlockShapeData.createBoxShape(ENEMY_SIZE);
        if (!isValidIndex(index, shapeData))
        {
            return null;
        }
        if (isExistIndex(index, shapeData))
        {
            var info = getMapObjectInfo(index);
            return null;
        }

        var enemyData = _enemyDataTable.findByName(enemyName);
        if (enemyData == null)
        {
            return null;
        }

        InstantiateObjectInfo   reValue = new InstantiateObjectInfo();
        reValue.mapObjParams.direction = dir;
        reValue.rotation = Quaternion.AngleAxis(MapDef.getAngle(dir), Vector3.up);
        reValue.resourceType = string.Empty;
        reValue.palletId = MapEditorUI.PALLET_ID.ENEMY;
        reValue.isParent = true;
        reValue.mapObjParams.enemyName = enemyName;
        reValue.collider = createMapObjectCollider(index);
        reValue.families = createChildren(reValue, index, shapeData);
        reValue.changeModel(enemyData.modelPackName, enemyData.modelFileName);

        _enemyStartPoints[_enemyStartPointCount] = reValue;
        ++_enemyStartPointCount;

        return reValue;
    }

    //----------------------------------------
    // ボス生成
    //----------------------------------------
    private AbstractMapObjectInfo createBossStartPoint(IntVector3 index, MapDef.DIR dir)
    {
        if (_bossStartPoint != null)
        {
            return null;
        }

        var shapeData = BlockShapeData.createBoxShape(BOSS_SIZE);
        if (!isValidIndex(index, shapeData))
        {
            return null;
        }
        if (isExistIndex(index, shapeData))
        {
            return null;
        }

        InstantiateObjectInfo   reValue = new InstantiateObjectInfo();
        reValue.setupGameObject(_prefabs.boss, mapRoot);
        reValue.position             = MapUtility.indexToPos(index);
        reValue.mapObjParams.direction     = dir;
        reValue.rotation             = Quaternion.AngleAxis(MapDef.getAngle(dir), Vector3.up);
        reValue.resourceType         = string.Empty;
        reValue.palletId             = MapEditorUI.PALLET_ID.BOSS;
        reValue.isParent             = true;
        reValue.collider = createMapObjectCollider(index);
        reValue.families = createChildren(reValue, index, shapeData);

        _bossStartPoint = reValue;

        return reValue;
    }

    //----------------------------------------
    // ゴール生成
    //----------------------------------------
    private AbstractMapObjectInfo createGoalPoint(IntVector3 index)
    {
        if (_goalPoint != null)
        {
            return null;
        }

        var shapeData = BlockShapeData.createBoxShape(GOAL_SIZE);
        if (!isValidIndex(index, shapeData))
        {
            return null;
        }
        if (isExistIndex(index, shapeData))
        {
            return null;
        }

        InstantiateObjectInfo   reValue = new InstantiateObjectInfo();
        reValue.setupGameObject(_prefabs.goal, mapRoot);
        reValue.position             = MapUtility.indexToPos(index);
        reValue.mapObjParams.direction     = MapDef.DIR.AXIS_Z_PLUS;
        reValue.rotation             = Quaternion.AngleAxis(MapDef.getAngle(MapDef.DIR.AXIS_Z_PLUS), Vector3.up);
        reValue.resourceType         = string.Empty;
        reValue.palletId             = MapEditorUI.PALLET_ID.GOAL;
        reValue.isParent             = true;
        reValue.collider             = createMapObjectCollider(index);
        reValue.families             = createChildren(reValue, index, shapeData);
        {

            if (reValue.obj != null)
            {
                var effect = reValue.obj.GetComponent<Effect>();
                if (effect != null)
                {
                    effect.play();
                }
            }
        }

        _goalPoint = reValue;

        return reValue;
    }

    //----------------------------------------
    // エスコートターゲット出現地点生成
    //----------------------------------------
    private AbstractMapObjectInfo createEscortTargetPoint(IntVector3 index, MapDef.DIR dir)
    {
        if (_escortTargetStartPoints.Length <= _escortTargetStartPointCount )
        {
            return null;
        }

        BlockShapeData.BoolArray2D[]  shapeData = BlockShapeData.createBoxShape(ESCORT_TARGET_SIZE);
        if (!isValidIndex(index, shapeData))
        {
            return null;
        }
        if (isExistIndex(index, shapeData))
        {
            return null;
        }

        InstantiateObjectInfo   reValue = new InstantiateObjectInfo();
        reValue.position = MapUtility.indexToPos(index);
        reValue.mapObjParams.direction = dir;
        reValue.rotation = Quaternion.AngleAxis(MapDef.getAngle(dir), Vector3.up);
        reValue.resourceType = string.Empty;
        reValue.palletId = MapEditorUI.PALLET_ID.ESCORT_TARGET;
        reValue.isParent = true;
        reValue.collider = createMapObjectCollider(index);
        reValue.families = createChildren(reValue, index, shapeData);
        reValue.changeModel("chara/chara_pack_01", "model_np001_boy");

        _escortTargetStartPoints[_escortTargetStartPointCount] = reValue;
        ++_escortTargetStartPointCount;

        return reValue;
    }

    //----------------------------------------
    // アイテム生成
    //----------------------------------------
    private AbstractMapObjectInfo createItemBox(IntVector3 index, MapDef.DIR dir)
    {
        var shapeData = BlockShapeData.createBoxShape(ITEM_SIZE);
        if (!isValidIndex(index, shapeData))
        {
            return null;
        }
        if (isExistIndex(index, shapeData))
        {
            return null;
        }

        InstantiateObjectInfo   reValue = new InstantiateObjectInfo();
        reValue.setupGameObject(_prefabs.itemBox, mapRoot);
        reValue.position = MapUtility.indexToPos(index);
        reValue.mapObjParams.direction = dir;
        reValue.rotation = Quaternion.AngleAxis(MapDef.getAngle(dir), Vector3.up);
        reValue.resourceType = string.Empty;
        reValue.palletId = MapEditorUI.PALLET_ID.ITEM_BOX;
        reValue.isParent = true;
        reValue.collider = createMapObjectCollider(index);
        reValue.families = createChildren(reValue, index, shapeData);

        return reValue;
    }

    //----------------------------------------
    // アタッチオブジェクト生成
    //----------------------------------------
    private AbstractMapObjectInfo createAttachObject(IntVector3 index, string[] types, MapDef.DIR dir, GameObject prefab, GameObject attachPrefab)
    {
        if (!isValidIndex(index))
        {
            return null;
        }

        if (types == null)
        {
            return null;
        }

        if (prefab == null)
        {
            return null;
        }

        int baseSizeY = 1;
        int baseIndecY = baseSizeY - 1;
        if (string.IsNullOrEmpty(_resourceType))
        {
            return null;
        }

        baseSizeY = getMapResourceSize(_resourceType).y;
        baseIndecY = baseSizeY - 1;
        if (baseIndecY < 0 || baseIndecY >= types.Length)
        {
            return null;
        }

        destroyMapObject(index);

        string  type = types[baseIndecY];
        if (string.IsNullOrEmpty(type))
        {
            return null;
        }

        BlockShapeData.BoolArray2D[]  shapeData   = getMapResourceShapeDatas(type);
        if (!isValidIndex(index, shapeData))
        {
            return null;
        }
        if (isExistIndex(index, shapeData))
        {
            return null;
        }

        InstantiateObjectInfo   reValue = new InstantiateObjectInfo();
        reValue.setupGameObject(getMapResource(type), mapRoot);
        reValue.position         = MapUtility.indexToPos(index);
        reValue.mapObjParams.direction = dir;
        reValue.rotation         = Quaternion.AngleAxis(MapDef.getAngle(dir), Vector3.up);
        reValue.blockProperty    = getBlockProperty(type);
        reValue.resourceType     = type;
        reValue.isParent         = true;
        reValue.collider = createMapObjectCollider(index);
        reValue.families = createChildren(reValue, index, shapeData);

        if (attachPrefab != null)
        {
            var attach  = GameObject.Instantiate(attachPrefab) as GameObject;
            attach.transform.position = MapUtility.indexToPos(index + IntVector3.AXIS_Y * baseSizeY);
            attach.transform.parent = reValue.obj.transform;

            var renders = attach.GetComponentsInChildren<Renderer>();
            if (renders != null)
            {
                Shader  standardShader  = Shader.Find("Standard");

                for (int index2 = 0 ; index2 < renders.Length ; ++index2)
                {
                    Renderer    render  = renders [index2];
                    if (render == null || (!(render is MeshRenderer) && !(render is SkinnedMeshRenderer)))
                    {
                        continue;
                    }

                    Material[] materials = render.materials;
                    foreach (Material mat in materials)
                    {
                        if (mat.shader.name == "Fuse/Custom/BatchingStandard" && standardShader != null)
                        {
                            mat.shader = standardShader;
                        }
                    }
                }
            }
        }

        return reValue;
    }

    //----------------------------------------
    // 形状データから子要素を生成
    //----------------------------------------
    private IntVector3[] createChildren(AbstractMapObjectInfo parent, IntVector3 index, BlockShapeData.BoolArray2D[] shapeDatas)
    {
        if (parent == null)
        {
            return null;
        }

        if (shapeDatas == null)
        {
            return null;
        }

        IntVector3  baseIndex   = MapDef.INVALID_INDEX;
        IntVector3  tempIndex   = IntVector3.ZERO;
        int         count       = 0;
        for(tempIndex.x = 0 ; tempIndex.x < shapeDatas.Length; tempIndex.x++)
        {
            for(tempIndex.y = 0 ; tempIndex.y < shapeDatas[tempIndex.x].length; tempIndex.y++)
            {
                for(tempIndex.z = 0 ; tempIndex.z < shapeDatas[tempIndex.x][tempIndex.y].length; tempIndex.z++)
                {
                    if (!shapeDatas[tempIndex.x][tempIndex.y][tempIndex.z])
                    {
                        continue;
                    }
                    if (baseIndex == MapDef.INVALID_INDEX)
                    {
                        baseIndex = tempIndex;
                        continue;
                    }
                    count++;
                }
            }
        }

        int mapDir      = (int)parent.mapObjParams.direction;
        IntVector3[] reValue   = new IntVector3[count];
        int          reValueCount = 0;
        for(tempIndex.x = 0 ; tempIndex.x < shapeDatas.Length; tempIndex.x++)
        {
            for(tempIndex.y = 0 ; tempIndex.y < shapeDatas[tempIndex.x].length; tempIndex.y++)
            {
                for(tempIndex.z = 0 ; tempIndex.z < shapeDatas[tempIndex.x][tempIndex.y].length; tempIndex.z++)
                {
                    if (!shapeDatas[tempIndex.x][tempIndex.y][tempIndex.z])
                    {
                        continue;
                    }
                    if (tempIndex == baseIndex)
                    {
                        continue;
                    }
                    ChildObjectInfo   child       = new ChildObjectInfo(parent);
                    child.isParent         = false;
                    child.blockProperty    = parent.blockProperty;
                    child.resourceType     = parent.resourceType;
                    child.families         = new IntVector3[1] {index};
                    child.palletId         = parent.palletId;

                    IntVector3   calcIndex = tempIndex - baseIndex;
                    calcIndex.rotateY90(mapDir);

                    IntVector3   calcResultIndex = index + calcIndex;
                    setMapObjectInfo(calcResultIndex, child);

                    reValue[reValueCount] = calcResultIndex;
                    
                    child.collider = createMapObjectCollider(calcResultIndex);
                    reValueCount++;
                }
            }
        }

        return reValue;
    }

	// マップオブジェクトのデータから、それに使われるコライダーを作成する
	BoxCollider createMapObjectCollider(IntVector3 index)
	{
        BoxCollider  reValue = mapRoot.gameObject.AddComponent<BoxCollider>();
        reValue.center       = objectPosToColliderCenter(MapUtility.indexToPos(index));
        reValue.size         = MapDef.MINIMUM_BOX_SIZE;
        return reValue;
	}


    //----------------------------------------
    // リソースデータのロード
    //----------------------------------------
    private bool loadResourceData(out MapResourceData mapResourceData)
    {
        mapResourceData = null;
        if (string.IsNullOrEmpty(_mapResourcePath))
        {
            return false;
        }

        mapResourceData = loadMapResource(_mapResourcePath);
        return (mapResourceData != null);
    }

    //----------------------------------------
    // プレイヤースタートポイントから
    // プレイヤーの番号に.
    //----------------------------------------
    private int startPointIdxToPlayerNumber(int playerStartPointIndex)
    {
        if (_playerStartPoints.Length <= playerStartPointIndex)
        {
            return INVALID_PLAYER_NUMBER;
        }

        if (0 > playerStartPointIndex)
        {
            return INVALID_PLAYER_NUMBER;
        }

        return playerStartPointIndex + 1;
    }


    //----------------------------------------
    // マップリソースのファイル名取得
    //----------------------------------------
    private string getMapResourceFileName(MapResourceData mapResData)
    {
        if(mapResData == null)
        {
            return string.Empty;
        }
        return mapResData.name;
    }

    //----------------------------------------
    // マップリソースのパック名取得
    //----------------------------------------
    private string getMapResourcePackName(string mapResDataName)
    {
       return string.Empty;
    }

    //----------------------------------------
    // マップ構築完了時の処理
    /**
     * @param mapData : 構築に使用されたマップデータ
     * @return none
     */
    protected void onCreated(MapData mapData)
    {
        if (mapData == null)
        {
            return;
        }

        _mapItemDataId      = mapData.mapItemDataId;
        _revengeCartIndexY  = mapData.revengeCartIndexY;

        {
            IntVector3[]    src        = mapData.startPoints;
            MapDef.DIR[]    srcDir     = mapData.startDirections;

            if (src != null)
            {
                for (int index = 0 ; index < src.Length ; ++index)
                {
                    MapDef.DIR  dir = MapDef.DIR.AXIS_Z_MINUS;
                    if (srcDir != null)
                    {
                        if (srcDir.isValidIndex(index))
                        {
                            dir = srcDir[index];
                        }
                    }

                    var tempMapObjInfoStartPoint    = _factory.create(0, src[index], dir);
                    setMapObjectInfo(src[index], tempMapObjInfoStartPoint);
                }

                _playerStartPointCount = src.Length;
            }
        }

        /* × EnemyStart */
        {
            /*** エネミーポイント 取得・設置 ***/
            {
                MapData.EnemyStartPointData[]    src    = mapData.enemyStartPointDatas;
                if (src != null)
                {
                    for (int index = 0 ; index < src.Length ; ++index)
                    {
                        string          enemyName       = src[index].name;
                        IntVector3      index2          = src[index].index;
                        MapDef.DIR      dir             = src[index].direction;
                        var   tempMapObjInfoEnemyStartPoint   = _factory.create(1, index2, dir);
                        if (tempMapObjInfoEnemyStartPoint == null)
                        {
                            continue;
                        }

                        setMapObjectInfo(index2, tempMapObjInfoEnemyStartPoint);

                        //------------
                        // 名前からモデルを特定し変更する
                        tempMapObjInfoEnemyStartPoint.mapObjParams.enemyName = enemyName;
                        var tempEnemyModel = _enemyDataTable.findByName(enemyName);
                        if (tempEnemyModel == null)
                        {
                            continue;
                        }
                        tempMapObjInfoEnemyStartPoint.changeModel(tempEnemyModel.modelPackName, tempEnemyModel.modelFileName);
                    }

                    _enemyStartPointCount = src.Length;
                }
            }
        }

        /* ◎ BossStart */
        {
            /*** ボススタート位置 取得・設置 ***/
            {
                IntVector3   src    = mapData.bossPoint;
                 if(src != MapDef.INVALID_INDEX)
                {
                    var tempMapObjInfoBossStartPoint = _factory.create(2,src, mapData.bossDirection);
                    setMapObjectInfo(src, tempMapObjInfoBossStartPoint);
                }
            }
        }

        /* ◎ Goal */
        {
            /*** ゴール位置 取得・設置 ***/
            {
                IntVector3   src    = mapData.goalPoint;
                if (src != MapDef.INVALID_INDEX)
                {
                    var tempMapObjInfoGoalPoint = _factory.create(3, src, MapDef.DIR.AXIS_Z_PLUS);
                    setMapObjectInfo(src, tempMapObjInfoGoalPoint);
                }
            }
        }

        /* × EscortTargetStart */
        {
            /*** エスコートターゲットスタート位置 取得・設置 ***/
            {
                MapData.EscortTargetStartPointData[]    src    = mapData.escortTargetStartPointDatas;
                if (src != null)
                {
                    for (int index = 0 ; index < src.Length ; ++index)
                    {
                        var index2      = src[index].index;
                        var tempMapObjInfoPlayerStartPoint = _factory.create(6, index2, src[index].direction);
                        setMapObjectInfo(index2, tempMapObjInfoPlayerStartPoint);
                    }

                    _escortTargetStartPointCount = src.Length;/* エスコートターゲットスポーン数 */
                }
            }
        }

        /* Area */
        {
            MapData.AreaData[]  src    = mapData.camTargetAreas;
            if (src != null)
            {
                for (int index = 0 ; index < src.Length ; ++index)
                {
                    MapData.AreaData    areaData    = src[index];
                    int                 areaIndex   = addArea(areaData.minIndex, areaData.maxIndex, MapEditorArea.TYPE.CAMERA_TARGET);

                    IntVector3[]    camTargets  = areaData.camTargets;
                    if (camTargets != null)
                    {
                        for (int camIndex = 0 ; camIndex < camTargets.Length ; ++camIndex)
                        {
                            int camTarget   = addCamTarget(camTargets[camIndex]);
                            if (camTarget < 0)
                            {
                                continue;
                            }
                            if (_camTargets.Length <= camTarget )
                            {
                                continue;
                            }

                            _camTargets[camTarget].setAreaToEmpty(areaIndex);
                        }
                    }
                }
            }
        }

        MapData.EscortTargetGoalAreaData[]  areaDatas    = mapData.escortGoalAreas;
        if (areaDatas != null)
        {
            for (int index = 0 ; index < areaDatas.Length ; ++index)
            {
                var areaData = areaDatas[index];
                addArea(areaData.minIndex, areaData.maxIndex, MapEditorArea.TYPE.ESCORT_TARGET_GOAL);
            }
        }

        _isClassic = mapData.isClassic;
    }

    //----------------------------------------
    // エリア選択時
    //----------------------------------------
    private void onSelectArea(AbstractMapEditorObject obj)
    {
        _objSelectEvents.onSelect(obj);
        var area = obj as MapEditorArea;
        if (area == null)
        {
            return;
        }

        for (int index = 0 ; index < _camTargets.Length ; ++index)
        {
            var camTarget = _camTargets[index];
            if (camTarget == null)
            {
                continue;
            }

            for (int areaLoopIndex = 0 ; areaLoopIndex < 5 ; ++areaLoopIndex)
            {
                var areaIndex = camTarget.getArea(areaLoopIndex);
                if (areaIndex != area.index)
                {
                    continue;
                }

                camTarget.select();
                break;
            }
        }
    }

    //--------------------------------------------------
    // エスコートターゲットエリア作成
    //--------------------------------------------------
    private MapData.EscortTargetGoalAreaData createEscortTargetGoalAreaData(IntVector3 minIndex, IntVector3 maxIndex, int mapHeight, int mapLenX, int mapLenZ)
    {
        List<MapData.EscortTargetGoalAreaEffectData> data = new List<MapData.EscortTargetGoalAreaEffectData>();

        var index    = IntVector3.ZERO;
        index.y      = 1;
        for (; index.y < mapHeight ; ++index.y)
        {
            bool isSomeColor = false;

            var min  = new IntVector3(mapLenX, 0, mapLenZ);
            var max  = new IntVector3(0      , 0, 0);
            for (index.x = minIndex.x ; index.x <= maxIndex.x ; ++index.x)
            {
                for (index.z = minIndex.z ; index.z <= maxIndex.z ; ++index.z)
                {
                    var info = getMapObjectInfo(index.x, index.y - 1, index.z);
                    if (info == null || !info.isExistObject || !info.blockProperty.isUp(1) || info.blockProperty.isUp(0))
                    {
                        continue;
                    }

                    bool checkFlag = true;
                    for (int heightLoop = 0 ; heightLoop < PLAYER_SIZE.y ; ++heightLoop)
                    {
                        var checkInfo = getMapObjectInfo(index.x, index.y + heightLoop, index.z);
                        if (checkInfo == null || 
                            !checkInfo.isExistObject ||
                            checkInfo.blockProperty.isUp(0))
                        {
                            continue;
                        }

                        checkFlag = false;
                        break;
                    }
                    if (!checkFlag)
                    {
                        continue;
                    }

                    isSomeColor = true;
                    min = IntVector3.min(min, index);
                    max = IntVector3.max(max, index);
                }
            }

            if (!isSomeColor)
            {
                continue;
            }

            min.y = 0;
            max.y = 0;
            var position = MapUtility.indexToPos(min + max + new IntVector3(0, index.y, 0));
            position.x *= 0.5f;
            position.z *= 0.5f;

            var scale  = MapUtility.indexToPos(max - min + new IntVector3(1, 0, 1));
            scale.y    = 1.0f;

            data.Add(new MapData.EscortTargetGoalAreaEffectData()
            {
                pos = position, 
                scale = scale,
            });
        }


        return (new MapData.EscortTargetGoalAreaData(){
            minIndex    = minIndex,     maxIndex    = maxIndex,     effectDatas = data.ToArray()});
    }
}
