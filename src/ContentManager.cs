/*
 * Loads the common battle pack and every character pack, then builds pools of player effects,
 * player skill assets, character models and one bomb, fire and item controller that callers borrow
 * and give back. startInit registers a staged state machine that Update steps once per frame. The
 * character loader is only stepped from the loadRes and waitInitCharacter states, so character
 * packs load alongside the common pack. The creation stages spend a per-frame budget from
 * getTimeLimit and resume from a saved counter on the next frame; isReadyBattleCommon reports true
 * once the wait state is reached. Lend methods move content under the caller's transform and empty
 * the pool slot, while return methods reset it and park it back under this object's transform, or
 * destroy it when the pool has no room.
 */
using System.Collections.Generic;

/// <summary>コンテンツ管理.</summary>
public class ContentManager : SingletonBaseWithGameObject<ContentManager>
{
    /// <summary>キャラクターモデル.</summary>
    public interface ICharaModel : IContent
    {
        /// <summary>キャラクターID.</summary>
        CharacterDataManager.CharacterID characterId { get; }
    }
    /// <summary>コンテンツ.</summary>
    public interface IContent
    {
        /// <summary>親の設定.</summary>
        void setContentParent(UnityEngine.Transform parent);

        /// <summary>リセット.</summary>
        void resetContent();

        /// <summary>破棄.</summary>
        void destroyContent();
    }
    /// <summary>プレイヤースキルアセット.</summary>
    public interface IPlayerSkillAssets : IContent
    {
        /// <summary>プレイヤースキルアセットキー.</summary>
        string playerSkillAssetsKey { get; }
    }
    /// <summary>キャラクターリソース.</summary>
    private struct CharacterResource
    {
        /// <summary>リソースハンドル.</summary>
        public IHandle resHdl;

        /// <summary>プレハブ.</summary>
        public UnityEngine.GameObject prefab;

        /// <summary>モデル.</summary>
        public ICharaModel model;
    }
    /// <summary>キャラクターリソースローダー.</summary>
    private class CharacterResourceLoader
    {
        /// <summary>
        /// Empty; init must be called with the owning manager before a request is accepted, since
        /// loadRequest ignores calls while _cntMgr is null.
        /// </summary>
        public CharacterResourceLoader()
        {

        }

        /// <summary>
        /// True from an accepted loadRequest until the machine is back in "init", so it covers the
        /// whole batch, not a single pack.
        /// </summary>
        public bool isLoading { get { return !_fsm.isState("init"); } }
        public void init(ContentManager cntMgr)
        {
            // Kept so execLoadRes can hand each loaded handle back through onLoadedCharacter.
            _cntMgr = cntMgr;

            // Three states: "init" is idle, "preLoadRes" picks the next id or finishes the batch,
            // and "loadRes" starts one pack load and waits for it.
            _fsm.init(
                new IFsmState[] 
                {
                    new FsmState("init", entryInit, null, null),
                    new FsmState("preLoadRes", null, execPreLoadRes, null),
                    new FsmState("loadRes", entryLoadRes, execLoadRes, null),
                });
            // Steps the machine once so it sits in the idle state before any request arrives.
            _fsm.execute();
        }
        public void reset()
        {
            _cntMgr = null;
            _characterIds = null;
            _curCharacterIdIndex = 0;
            // reset leaves _cntMgr null, so loadRequest is ignored until init runs again.
            _fsm.clearAll();
        }
        public void update()
        {
            _fsm.execute();
        }
        /// <summary>
        /// Accepts one batch at a time: the request is dropped before init, while a batch is
        /// running, while an id list is still held, or for a null array.
        /// </summary>
        public void loadRequest(CharacterDataManager.CharacterID[] characterIds)
        {
            if (_cntMgr == null) { return; }
            if (!_fsm.isState("init")) { return; }
            if (_characterIds != null) { return; }
            if (characterIds == null) { return; }
            // _characterIds is only cleared by entryInit or reset, which is what lets the next
            // batch in.
            _characterIds = characterIds;
            _curCharacterIdIndex = 0;
            _fsm.setState("preLoadRes");
            // Steps right after switching so the batch starts within this call rather than on the
            // next update.
            _fsm.execute();
        }

        private void entryInit(FsmSystem fsm)
        {
            // Clearing the list on entering idle is what allows loadRequest to accept the next
            // batch.
            _characterIds = null;
            _curCharacterIdIndex = 0;
        }

        /// <summary>
        /// Decision point between packs: with ids [a, b, c] it runs before a, b and c and once more
        /// with index 3, which is out of range, so the loader goes idle.
        /// </summary>
        private FsmSystem.ACTION execPreLoadRes(FsmSystem fsm)
        {
            // 全キャラクターを読み込んだならば待機状態に移行
            if (_characterIds == null || !_characterIds.isValidIndex(_curCharacterIdIndex))
            {
                fsm.setState("init");
            }
            else
            {
                fsm.setState("loadRes");
            }
            return FsmSystem.ACTION.END;
        }
        private void entryLoadRes(FsmSystem fsm)
        {
            // An out-of-range index or an id with no character info sends the loader to idle, so
            // any ids after it in the batch are not loaded.
            if (_characterIds == null || !_characterIds.isValidIndex(_curCharacterIdIndex))
            {
                // インデックス値が異常値の場合は待機状態に移行
                fsm.setState("init");
                return;
            }
            ResourceManager resMgr = ResourceManager.getInstance();
            CharacterDataManager charaDataMgr = CharacterDataManager.getInstance();
            CharacterDataManager.CharacterID characterId = _characterIds[_curCharacterIdIndex];
            CharacterInfoDataTable.CharacterInfoData charaInfo = charaDataMgr.getCharacterInfo(characterId);
            if (charaInfo == null)
            {
                // キャラクターIDから情報を取得できない場合は待機状態に移行
                fsm.setState("init");
                return;
            }
            // Only one pack is in flight at a time; its handle is kept until execLoadRes sees it
            // loaded.
            _tmpCharaResHdl = resMgr.load(charaInfo.charPack);
        }
        private FsmSystem.ACTION execLoadRes(FsmSystem fsm)
        {
            // ロード待ち
            ResourceManager resMgr = ResourceManager.getInstance();
            if (resMgr == null) { return FsmSystem.ACTION.END; }
            // Waits frame by frame until the pack reports loaded; a null handle is not waited on
            // and is passed to the callback as is.
            if (_tmpCharaResHdl != null && !resMgr.isLoaded(_tmpCharaResHdl)) { return FsmSystem.ACTION.END; }

            // 読み込んだリソースをコールバックする
            if (_characterIds == null || !_characterIds.isValidIndex(_curCharacterIdIndex))
            {
                // インデックス値が異常値の場合は待機状態に移行
                fsm.setState("init");
                return FsmSystem.ACTION.END;
            }
            CharacterDataManager.CharacterID characterId = _characterIds[_curCharacterIdIndex];
            // Hands the handle to the manager's callback; the loader drops its own reference on
            // the next line.
            _cntMgr.onLoadedCharacter(characterId, _tmpCharaResHdl);
            _tmpCharaResHdl = null;

            // 読み込みキャラクターを進める
            ++_curCharacterIdIndex;
            // Going back to preLoadRes after advancing the index either loads the next id or ends
            // the batch.
            fsm.setState("preLoadRes");
            return FsmSystem.ACTION.END;
        }
        /// <summary>
        /// Names of the loader's three states, the same strings passed to FsmState and setState
        /// above.
        /// </summary>
        private struct STATE
        {
            public const string INIT = "init";
            public const string PRE_LOAD_RES = "preLoadRes";
            public const string LOAD_RES = "loadRes";
        }

        private ContentManager _cntMgr;
        /// <summary>
        /// Batch of ids being loaded; null while idle.
        /// </summary>
        private CharacterDataManager.CharacterID[] _characterIds;
        /// <summary>
        /// Position of the id currently loading, advanced after each callback.
        /// </summary>
        private int _curCharacterIdIndex;
        /// <summary>
        /// Handle of the pack currently loading; cleared once passed to the manager.
        /// </summary>
        private IHandle _tmpCharaResHdl;
        /// <summary>
        /// The loader's own state machine, separate from the manager's _fsm and stepped only
        /// through update.
        /// </summary>
        private FsmSystem _fsm = new FsmSystem();
    }
    /// <summary>
    /// Names of the manager's states, matching the literals used in startInit and setState.
    /// </summary>
    private struct STATE
    {
        public const string WAIT_INIT_CHARACTER = "waitInitCharacter";
        public const string LOAD_RES = "loadRes";
        public const string CREATE_PLAYER_EFFECTS = "createPlayerEffects";
        public const string CREATE_PLAYER_SKILLS = "createPlayerSkillAssets";
        public const string PRE_INIT_BOMB = "preInitBomb";
        public const string INIT_BOMB = "initBomb";
        public const string PRE_INIT_FIRE = "preInitFire";
        public const string INIT_FIRE_EFF = "initFireEff";
        public const string INIT_FIRE = "initFire";
        public const string PRE_INIT_ITEM = "preInitItem";
        public const string INIT_ITEM = "initItem";
        public const string INIT_END_CMN_BTL = "initEndCmnBtl";
        public const string LOAD_REQ_RES = "loadReqRes";
        public const string WAIT = "wait";
    }

    /// <summary>キャラクター読み込み中であるかを取得.</summary>
    public bool isLoadingCharacter { get { return _charaResLoader.isLoading; } }

    /// <summary>バトル共通処理で初期化ステートに移行可能であることを取得.</summary>
    public bool isReadyBattleCommon() { return _fsm.isState("wait"); }

    /// <summary>爆弾コントローラーを貸出.</summary>
    public BombController lendBombController(UnityEngine.Transform root)
    {
        // A single controller is shared: each lend moves its bomb root under the caller's
        // transform and returns the same instance, with no record of who holds it. Null until
        // execPreInitBomb has created it.
        if (_bomb == null) { return null; }
        _bomb.setBombRoot(root);
        return _bomb;
    }
    /// <summary>爆弾コントローラーを返却.</summary>
    public void returnBombController(BombController bomb)
    {
        // Only the instance handed out by lendBombController is taken back; any other value,
        // including null, is ignored. The bomb root is then moved back under this object's
        // transform.
        if (_bomb != bomb) { return; }

        if (bomb == null) { return; }
        _bomb.resetAll();
        _bomb.setBombRoot(transform);
    }
    
    /// <summary>炎コントローラーを貸出.</summary>
    public FireController lendFireController(UnityEngine.Transform root)
    {
        if (_fire == null) { return null; }
        _fire.setFireRoot(root);
        return _fire;
    }
    /// <summary>炎コントローラーを返却.</summary>
    public void returnFireController(FireController fire)
    {
        if (_fire != fire) { return; }

        if (fire == null) { return; }
        _fire.resetAll();
        _fire.setFireRoot(transform);
        // Fire also drops its camera references on return, just as items drop their item infos
        // below.
        _fire.setCameras(null);
    }
    
    /// <summary>アイテムコントローラーを貸出.</summary>
    public ItemController lendItemController(UnityEngine.Transform root)
    {
        if (_item == null) { return null; }
        // Unlike bombs and fire, items are reset on lend as well as on return.
        _item.resetAll();
        _item.setItemRoot(root);
        return _item;
    }
    /// <summary>アイテムコントローラーを返却.</summary>
    public void returnItemController(ItemController item)
    {
        if (_item != item) { return; }

        if (item == null) { return; }
        _item.resetAll();
        _item.setItemInfos(null);
        _item.setItemRoot(transform);
    }

    /// <summary>キャラクターのモデルを貸出.</summary>
    public ICharaModel lendCharacterModel(CharacterDataManager.CharacterID characterId, UnityEngine.Transform parent)
    {
        // Only ids entered by entryLoadRes or onLoadedCharacter have an entry; any other id gives
        // null.
        if (!_charaResources.ContainsKey(characterId)) { return null; }
        object obj = _charaResources[characterId];
        if (!(obj is CharacterResource)) { return null; }
        // Unboxing copies the struct, so a change to charaRes only takes effect once it is written
        // back to the table.
        CharacterResource charaRes = (CharacterResource)obj;

        // モデルの作成がまだならば新規作成
        if (charaRes.model == null)
        {
            // When the pooled model is already lent, or was never built, a new model is made from
            // the prefab; the pool only holds it if it is later returned.
            Player.CharacterModel model = new Player.CharacterModel(characterId);
            model.create(charaRes.prefab);
            model.setContentParent(parent);
            return model;
        }
        else
        {
            // モデル作成済みであれば貸出
            ICharaModel model = charaRes.model;
            model.resetContent();
            model.setContentParent(parent);
            // Clearing the slot marks the pooled model as lent, so a second lend for the same id
            // builds a fresh model.
            charaRes.model = null;
            _charaResources[characterId] = charaRes;
            return model;
        }
    }
    /// <summary>キャラクターのモデルを返却.</summary>
    public void returnCharacterModel(ICharaModel characterModel)
    {
        if (characterModel == null) { return; }
        CharacterDataManager.CharacterID characterId = characterModel.characterId;
        if (!_charaResources.ContainsKey(characterId)) { return; }
        object obj = _charaResources[characterId];
        if (!(obj is CharacterResource)) { return; }

        if (characterModel == null) { return; }
        CharacterResource charaRes = (CharacterResource)obj;
        // Each id pools at most one model: if the slot is already filled, the returned model is
        // destroyed; otherwise it is reset, parented here and stored.
        if (charaRes.model != null)
        {
            characterModel.destroyContent();
        }
        else
        {
            characterModel.resetContent();
            characterModel.setContentParent(transform);
            charaRes.model = characterModel;
            _charaResources[characterId] = charaRes;
        }
    }

    /// <summary>プレイヤーエフェクトを貸出.</summary>
    public IContent lendPlayerEffects(UnityEngine.Transform parent)
    {
        // Hands out the first filled slot and empties it; when all slots are empty it returns
        // null.
        for (int i = 0; i < _playerEffects.Length; ++i)
        {
            IContent eff = _playerEffects[i];
            if (eff == null) { continue; }
            eff.setContentParent(parent);
            _playerEffects[i] = null;
            return eff;
        }
        return null;
    }
    /// <summary>プレイヤーエフェクトを返却.</summary>
    public void returnPlayerEffects(IContent effects)
    {
        if (effects == null) { return; }

        // Fills the first empty slot; when every slot is filled, the returned effects are
        // destroyed instead.
        for (int i = 0; i < _playerEffects.Length; ++i)
        {
            if (_playerEffects[i] != null) { continue; }
            effects.resetContent();
            effects.setContentParent(transform);
            _playerEffects[i] = effects as Player.CommonEffects;
            return;
        }
        effects.destroyContent();
    }

    /// <summary>プレイヤースキルを貸出.</summary>
    public IPlayerSkillAssets lendPlayerSkillAssets(string assetName, UnityEngine.Transform parent)
    {
        IPlayerSkillAssets[] assets;
        // Pools are keyed by playerSkillAssetsKey, as built in execCreatePlayerSkillAssets, so
        // assetName must equal that key; an unknown name gives null.
        if (!_playerSkillAssets.TryGetValue(assetName, out assets)) { return null; }
        for (int i = 0; i < assets.Length; ++i )
        {
            IPlayerSkillAssets asset = assets[i];
            if (asset == null) { continue; }
            asset.setContentParent(parent);
            assets[i] = null;
            return asset;
        }
        return null;
    }
    /// <summary>プレイヤースキルを返却.</summary>
    public void returnPlayerSkillAssets(IPlayerSkillAssets asset)
    {
        if (asset == null) { return; }

        IPlayerSkillAssets[] assets;
        // An asset whose key has no pool is destroyed rather than kept.
        if (!_playerSkillAssets.TryGetValue(asset.playerSkillAssetsKey, out assets))
        {
            asset.destroyContent();
            return;
        }
        for (int i = 0; i < assets.Length; ++i)
        {
            if (assets[i] != null) { continue; }
            asset.resetContent();
            asset.setContentParent(transform);
            assets[i] = asset;
            return;
        }
        // All 8 slots are filled, so the surplus asset is destroyed.
        asset.destroyContent();
    }

    /// <summary>UIキャラクタースプライトの取得.</summary>
    public UnityEngine.Sprite getCharacterIcon(CharacterDataManager.CharacterID characterId, string spriteName)
    {
        // Returns null until onLoadedCharacter has stored the character's pack handle; the sprite
        // is then looked up by name in that pack.
        if (!_charaResources.ContainsKey(characterId)) { return null; }
        object obj = _charaResources[characterId];
        if (!(obj is CharacterResource)) { return null; }
        CharacterResource charaRes = (CharacterResource)obj;
        if (charaRes.resHdl == null) { return null; }
        ResourceManager resMgr = ResourceManager.getInstance();
        return resMgr.getAsset<UnityEngine.Sprite>(charaRes.resHdl, spriteName);
    }

    /// <summary>バトル共通の初期化を開始.</summary>
    public void startInit()
    {
        // Registered in the order the staged init runs. initEndCmnBtl jumps straight to "wait", so
        // loadReqRes is not reached along that path.
        _fsm.init(
            new IFsmState[]
            {
                new FsmState("loadRes", entryLoadRes, execLoadRes, exitLoadRes),
                new FsmState("waitInitCharacter", null, execWaitInitCharacter, null),
                new FsmState("createPlayerEffects", entryCreatePlayerEffects, execCreatePlayerEffects, exitCreatePlayerEffects),
                new FsmState("createPlayerSkillAssets", entryCreatePlayerSkillAssets, execCreatePlayerSkillAssets, exitCreatePlayerSkillAssets),
                new FsmState("preInitBomb", null, execPreInitBomb, null),
                new FsmState("initBomb", entryInitBomb, execInitBomb, exitInitBomb),
                new FsmState("preInitFire", null, execPreInitFire, null),
                new FsmState("initFireEff", null, execInitFireEff, null),
                new FsmState("initFire", entryInitFire, execInitFire, exitInitFire),
                new FsmState("preInitItem", null, execPreInitItem, null),
                new FsmState("initItem", entryInitItem, execInitItem, exitInitItem),
                new FsmState("initEndCmnBtl", null, execInitEndCmnBtl, null),

                new FsmState("loadReqRes", entryLoadReqRes, execLoadReqRes, exitLoadReqRes),
                new FsmState("wait", entryWait, null, null),
            });
        // The loader is initialised before the first step because entryLoadRes posts its request
        // to it, and loadRequest ignores calls while the loader has no manager.
        _charaResLoader.init(this);
        // Steps at once so that the common pack and character loads start within this call.
        _fsm.execute();
    }

    private void Update()
    {
        // Advances the init by one step per frame; the character loader has no Update of its own
        // and moves only when the loadRes or waitInitCharacter state pumps it.
        _fsm.execute();
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The state machine is cleared first, so no stage handler runs against the resources
        // released below.
        _fsm.clearAll();

        for (int i = 0; i < _playerEffects.Length; ++i)
        {
            IContent effect = _playerEffects[i];
            if (effect == null) { continue; }
            effect.destroyContent();
            _playerEffects[i] = null;
        }
        // Only the references are dropped; these prefabs come from the common pack, which is
        // unloaded further down.
        for (int i = 0; i < _tmpPlayerEffPrefabs.Length; ++i)
        {
            _tmpPlayerEffPrefabs[i] = null;
        }
        _createdPlayerEffects = 0;

        _playerSkillAssets.Clear();
        _tmpPlayerSkillAssets = null;
        _createdPlayerSkills = 0;

        if (_bomb != null)
        {
            _bomb.destroy();
            _bomb = null;
        }
        if (_fire != null)
        {
            _fire.destroy();
            _fire = null;
        }
        if (_item != null)
        {
            _item.destroy();
            _item = null;
        }
        // Handles are unloaded only while a ResourceManager still exists; after that, the table is
        // cleared and set to null.
        ResourceManager resMgr = ResourceManager.getInstance();
        if (resMgr != null)
        {
            if (_cmnBtlResHdl != null)
            {
                resMgr.unload(_cmnBtlResHdl);
                _cmnBtlResHdl = null;
            }
            if (_charaResources != null)
            {
                // Iterating Values yields a copy of each struct, which is enough here because
                // nothing is written back.
                foreach (CharacterResource charaRes in _charaResources.Values)
                {
                    if (charaRes.model != null)
                    {
                        charaRes.model.destroyContent();
                    }
                    if (charaRes.resHdl != null)
                    {
                        resMgr.unload(charaRes.resHdl);
                    }
                }
                _charaResources.Clear();
                _charaResources = null;
            }
        }
    }

    private void entryLoadRes(FsmSystem fsm)
    {
        // リソースの読み込み
        ResourceManager resMgr = ResourceManager.getInstance();
        // execLoadRes waits on this handle, and every later stage reads its prefabs and tables
        // from it.
        _cmnBtlResHdl = resMgr.load("common_battle_pack");

        // キャラクターの読み込み
        CharacterDataManager charaDataMgr = CharacterDataManager.getInstance();
        int characterCount = charaDataMgr.getTotalCharacterCount();
        // Slots follow the sorted character list; a slot whose info is null keeps the default id.
        CharacterDataManager.CharacterID[] characterIds = new CharacterDataManager.CharacterID[characterCount];
        // Every listed id gets an empty entry up front, so lookups find it before its pack has
        // loaded.
        _charaResources = new System.Collections.Hashtable(characterCount);
        for (int i = 0; i < characterCount; ++i)
        {
            CharacterInfoDataTable.CharacterInfoData charaInfo = charaDataMgr.getCharacterInfoFromSorted(i);
            if (charaInfo == null) { continue; }
            CharacterDataManager.CharacterID characterId = CharacterDataManager.getCharacterId(charaInfo);
            characterIds[i] = characterId;
            _charaResources.Add(characterId, new CharacterResource());
        }
        _charaResLoader.loadRequest(characterIds);
    }
    private FsmSystem.ACTION execLoadRes(FsmSystem fsm)
    {
        _charaResLoader.update();
        ResourceManager resMgr = ResourceManager.getInstance();
        // Only the common pack gates this state; characters keep loading through the update above
        // and are waited for in waitInitCharacter.
        if (!resMgr.isLoaded(_cmnBtlResHdl)) { return FsmSystem.ACTION.END; }
        fsm.next(); // 読み込み完了の為次のステートへ
        return FsmSystem.ACTION.END;
    }
    private void exitLoadRes(FsmSystem fsm)
    {
    }

    private FsmSystem.ACTION execWaitInitCharacter(FsmSystem fsm)
    {
        _charaResLoader.update();
        // Moves on only when the loader is back in its idle state, which happens after the last
        // id's callback.
        if (_charaResLoader.isLoading) { return FsmSystem.ACTION.END; }
        fsm.next(); // 読み込み完了の為次のステートへ
        return FsmSystem.ACTION.END;
    }

    private void entryCreatePlayerEffects(FsmSystem fsm)
    {
        // Effects left from an earlier run are destroyed, so the pool is rebuilt from scratch.
        for (int i = 0; i < _playerEffects.Length; ++i)
        {
            IContent eff = _playerEffects[i];
            if (eff == null) { continue; }
            eff.destroyContent();
            _playerEffects[i] = null;
        }
        _createdPlayerEffects = 0;

        ResourceManager resMgr = ResourceManager.getInstance();
        // Fills _tmpPlayerEffPrefabs in the same order as PLAYER_EFFECT_NAMES, so both arrays need
        // the same length of 18.
        for (int prefabIndex = 0; prefabIndex < PLAYER_EFFECT_NAMES.Length; ++prefabIndex)
        {
            string effName = PLAYER_EFFECT_NAMES[prefabIndex];
            _tmpPlayerEffPrefabs[prefabIndex] = resMgr.getAsset<UnityEngine.GameObject>(_cmnBtlResHdl, effName);
        }
    }
    private FsmSystem.ACTION execCreatePlayerEffects(FsmSystem fsm)
    {
        // At least one effect set is built per frame because the time check comes after creation.
        // If the budget runs out after three sets, the next frame resumes at index 3 through
        // _createdPlayerEffects.
        float timeLimit = getTimeLimit();
        for (int i = _createdPlayerEffects; i < _playerEffects.Length; ++i)
        {
            Player.CommonEffects playerEff = new Player.CommonEffects();
            playerEff.create(_tmpPlayerEffPrefabs);
            playerEff.setContentParent(transform);
            _playerEffects[i] = playerEff;
            ++_createdPlayerEffects;
            if (UnityEngine.Time.realtimeSinceStartup >= timeLimit) { return FsmSystem.ACTION.END; }
        }
        fsm.next(); // 作成完了の為次へ
        return FsmSystem.ACTION.END;
    }
    private void exitCreatePlayerEffects(FsmSystem fsm)
    {
        // The prefab references are only needed while building, so they are dropped on leaving the
        // state.
        for (int i = 0; i < _tmpPlayerEffPrefabs.Length; ++i)
        {
            _tmpPlayerEffPrefabs[i] = null;
        }
    }

    private void entryCreatePlayerSkillAssets(FsmSystem fsm)
    {
        _playerSkillAssets.Clear();
        _createdPlayerSkills = 0;

        // 一時バッファにリソースを取得
        ResourceManager resMgr = ResourceManager.getInstance();
        // A null list leaves _tmpPlayerSkillAssets as it was; after exitCreatePlayerSkillAssets it
        // is null, which the build loop treats as nothing to build.
        string[] assetNames = CharacterDataManager.getInstance().getPlayerSkillAssetsPaths();
        if (assetNames != null)
        {
            _tmpPlayerSkillAssets = new AbstractPlayerSkillAssets[assetNames.Length];
            for (int i = 0; i < assetNames.Length; ++i)
            {
                string assetName = assetNames[i];
                if (string.IsNullOrEmpty(assetName))
                {
                    continue;
                }
                // 名前から検索してアセット取得
                AbstractPlayerSkillAssets asset = resMgr.getAsset<AbstractPlayerSkillAssets>(_cmnBtlResHdl, assetName);
                // Empty names and missing assets leave a null slot, which the build loop skips.
                _tmpPlayerSkillAssets[i] = asset;
            }
        }
    }
    private FsmSystem.ACTION execCreatePlayerSkillAssets(FsmSystem fsm)
    {
        float timeLimit = getTimeLimit();
        // Each template fills all 8 slots of its key's pool. _createdPlayerSkills records the next
        // template, so a frame that runs out of time resumes after the last finished one.
        for (int i = _createdPlayerSkills; _tmpPlayerSkillAssets != null && i < _tmpPlayerSkillAssets.Length; ++i)
        {
            AbstractPlayerSkillAssets asset = _tmpPlayerSkillAssets[i];
            if (asset == null) { continue; }
            string key = asset.playerSkillAssetsKey;
            if (!_playerSkillAssets.ContainsKey(key))
            {
                // Templates that share a key share one pool array.
                _playerSkillAssets[key] = new ContentManager.IPlayerSkillAssets[PLAYER_SKILL_ASSETS_BUFFER_COUNT];
            }
            IPlayerSkillAssets[] assets = _playerSkillAssets[key];

            // 生成に失敗する時もあるので
            // 生成時だけヌル参照をならないように注意
            for (int assetIndex = 0; assetIndex < assets.Length; ++assetIndex)
            {
                AbstractPlayerSkillAssets playerSkillAssets = asset.instantiate();
                // A failed instantiate leaves that slot null, so a pool can hold fewer than 8
                // usable assets.
                if (playerSkillAssets == null) { continue; }
                playerSkillAssets.setContentParent(transform);
                assets[assetIndex] = playerSkillAssets;
            }
            _createdPlayerSkills = i + 1;
            if (UnityEngine.Time.realtimeSinceStartup >= timeLimit) { return FsmSystem.ACTION.END; }
        }
        fsm.next(); // 作成完了の為次へ
        return FsmSystem.ACTION.END;
    }
    private void exitCreatePlayerSkillAssets(FsmSystem fsm)
    {
        _tmpPlayerSkillAssets = null;
    }

    private FsmSystem.ACTION execPreInitBomb(FsmSystem fsm)
    {
        // 爆弾作成情報
        ResourceManager resMgr = ResourceManager.getInstance();
        // Positions in the array are kept even where an entry has no model prefab; only the
        // entries with an eff_bmb prefab set an effect prefab and a tracking flag.
        _bombCreateInfo = new Bomb.CreateInfo
        {
            prefabs = new Bomb.CreateInfo.Prefabs[]
            {
                new Bomb.CreateInfo.Prefabs{ modelPrefab = resMgr.getAsset<UnityEngine.GameObject>(_cmnBtlResHdl, "model_ob001_bomb") },
                new Bomb.CreateInfo.Prefabs{ modelPrefab = null },
                new Bomb.CreateInfo.Prefabs{ modelPrefab = resMgr.getAsset<UnityEngine.GameObject>(_cmnBtlResHdl, "model_ob002_penetrationbomb") },
                new Bomb.CreateInfo.Prefabs{ modelPrefab = resMgr.getAsset<UnityEngine.GameObject>(_cmnBtlResHdl, "model_ob003_boyoyonbomb") },
                new Bomb.CreateInfo.Prefabs{ modelPrefab = resMgr.getAsset<UnityEngine.GameObject>(_cmnBtlResHdl, "model_ob006_magnetbomb"), effPrefab = resMgr.getAsset<UnityEngine.GameObject>(_cmnBtlResHdl, "eff_bmb001"), isTrackingEff = true },
                new Bomb.CreateInfo.Prefabs{ modelPrefab = resMgr.getAsset<UnityEngine.GameObject>(_cmnBtlResHdl, "model_ob007_golembomb"), effPrefab = resMgr.getAsset<UnityEngine.GameObject>(_cmnBtlResHdl, "eff_bmb002"), isTrackingEff = false },
                new Bomb.CreateInfo.Prefabs{ modelPrefab = null, effPrefab = resMgr.getAsset<UnityEngine.GameObject>(_cmnBtlResHdl, "eff_bmb003"), isTrackingEff = true },
                new Bomb.CreateInfo.Prefabs{ modelPrefab = resMgr.getAsset<UnityEngine.GameObject>(_cmnBtlResHdl, "model_ob009_sexybomb") },
                new Bomb.CreateInfo.Prefabs{ modelPrefab = resMgr.getAsset<UnityEngine.GameObject>(_cmnBtlResHdl, "model_ob010_plasmabomb") },
            },
            unexplodedEffectPrefab = resMgr.getAsset<UnityEngine.GameObject>(_cmnBtlResHdl, "eff_exp001"),
        };

        // 初回確保
        _bomb = new BombController();
        // The buffer is set up under this object's transform before execInitBomb builds bombs in
        // time-limited steps.
        _bomb.initBombBuffer(_bombCreateInfo, transform);
        fsm.next();
        return FsmSystem.ACTION.END;
    }
    private void entryInitBomb(FsmSystem fsm)
    {
        
    }
    private FsmSystem.ACTION execInitBomb(FsmSystem fsm)
    {
        float timeLimit = getTimeLimit();
        // Called each frame with a new deadline; the state only moves on once isCreated is true.
        _bomb.create(_bombCreateInfo, timeLimit);
        if (!_bomb.isCreated) { return FsmSystem.ACTION.END; }
        fsm.next(); // 初期化完了の為次へ
        return FsmSystem.ACTION.END;
    }
    private void exitInitBomb(FsmSystem fsm)
    {
        
    }

    private FsmSystem.ACTION execPreInitFire(FsmSystem fsm)
    {
        _fire = new FireController();
        // Buffer setup comes first, then the effect in initFireEff, then the time-limited creation
        // in initFire.
        _fire.initFireBuffer();
        fsm.next();
        return FsmSystem.ACTION.END;
    }
    private FsmSystem.ACTION execInitFireEff(FsmSystem fsm)
    {
        // 炎用の簡素なエフェクトを作成
        ResourceManager resMgr = ResourceManager.getInstance();
        UnityEngine.GameObject fireSimplePrefab = resMgr.getAsset<UnityEngine.GameObject>(_cmnBtlResHdl, "eff_exp000");
        // Runs as its own state so the simple fire effect is set up after the buffer exists and
        // before execInitFire creates fires.
        _fire.initEffect(fireSimplePrefab, transform, null);

        fsm.next();
        return FsmSystem.ACTION.END;
    }
    private void entryInitFire(FsmSystem fsm)
    {
        
    }
    private FsmSystem.ACTION execInitFire(FsmSystem fsm)
    {
        float timeLimit = getTimeLimit();
        // Repeated each frame with a new deadline until isCreated is true.
        _fire.create(timeLimit);
        if (!_fire.isCreated) { return FsmSystem.ACTION.END; }
        fsm.next(); // 初期化完了の為次へ
        return FsmSystem.ACTION.END;
    }
    private void exitInitFire(FsmSystem fsm)
    {

    }

    private FsmSystem.ACTION execPreInitItem(FsmSystem fsm)
    {
        _item = new ItemController();
        _item.initItemBuffer(transform);
        Item.CreateInfo.Prefabs[] prefabs = null;
        ResourceManager resMgr = ResourceManager.getInstance();
        ItemDataTable itemDataTable = resMgr.getAsset<ItemDataTable>(_cmnBtlResHdl, "ItemDataTable");
        if (itemDataTable != null)
        {
            // Prefabs are indexed by itemType cast to int; rows whose type falls outside the 17
            // slots are skipped, and unused slots stay null. Without the table, prefabs stays
            // null.
            prefabs = new Item.CreateInfo.Prefabs[17];
            for (int i = 0; i < itemDataTable.itemDataCount; ++i)
            {
                ItemDataTable.ItemData data = itemDataTable.getItemData(i);
                if (data == null) { continue; }
                int typeIndex = (int)data.itemType;
                if (!prefabs.isValidIndex(typeIndex)) { continue; }
                prefabs[typeIndex] = new Item.CreateInfo.Prefabs
                {
                    modelPrefab = resMgr.getAsset<UnityEngine.GameObject>(_cmnBtlResHdl, data.prefabName)
                };
            }
        }

        // 初回確保
        _itemCreateInfo = new Item.CreateInfo
        {
            effPrefab = resMgr.getAsset<UnityEngine.GameObject>(_cmnBtlResHdl, "eff_app000"),
            root = transform,
            prefabs = prefabs
        };
        // The creation info built above uses this transform as root, the eff_app000 effect and the
        // prefab array; execInitItem creates items from it.
        fsm.next();
        return FsmSystem.ACTION.END;
    }
    private void entryInitItem(FsmSystem fsm)
    {
        
    }
    private FsmSystem.ACTION execInitItem(FsmSystem fsm)
    {
        float timeLimit = getTimeLimit();
        // Same per-frame pattern as bombs and fire: retried with a new deadline until isCreated is
        // true.
        _item.create(_itemCreateInfo, timeLimit);
        if (!_item.isCreated) { return FsmSystem.ACTION.END; }
        fsm.next(); // 初期化完了の為次へ
        return FsmSystem.ACTION.END;
    }
    private void exitInitItem(FsmSystem fsm)
    {

    }

    private FsmSystem.ACTION execInitEndCmnBtl(FsmSystem fsm)
    {
        // Goes straight to "wait", the state isReadyBattleCommon checks for.
        _fsm.setState("wait");
        return FsmSystem.ACTION.END;
    }

    private void entryLoadReqRes(FsmSystem fsm)
    {

    }
    private FsmSystem.ACTION execLoadReqRes(FsmSystem fsm)
    {
        // Does no loading of its own and moves straight to "wait".
        fsm.setState("wait"); // 読み込み完了の為次のステートへ
        return FsmSystem.ACTION.END;
    }
    private void exitLoadReqRes(FsmSystem fsm)
    {

    }
    private void entryWait(FsmSystem fsm)
    {

    }
    

    /// <summary>時間制限取得.</summary>
    private float getTimeLimit()
    {
        // 0.004166667 s is 1/240 s, about 4.17 ms, a quarter of a 16.67 ms frame at 60 fps;
        // callers get an absolute deadline on the realtimeSinceStartup clock.
        const float TIME_LIMIT = 0.004166667f; // 60fps用に設定してあります
        return UnityEngine.Time.realtimeSinceStartup + TIME_LIMIT;
    }

    /// <summary>読み込んだキャラクターリソースのコールバック.</summary>
    private void onLoadedCharacter(CharacterDataManager.CharacterID characterId, IHandle resHdl)
    {
        // キャラクター情報の取得
        CharacterDataManager charaDataMgr = CharacterDataManager.getInstance();
        CharacterInfoDataTable.CharacterInfoData charaInfo = charaDataMgr.getCharacterInfo(characterId);
        // An id without character info is dropped and nothing is stored.
        if (charaInfo == null) { return; }

        if (!_charaResources.ContainsKey(characterId))
        {
            // Ids not added by entryLoadRes get their entry here.
            _charaResources.Add(characterId, new CharacterResource());
        }
        object obj = _charaResources[characterId];
        if (!(obj is CharacterResource)) { return; }

        ResourceManager resMgr = ResourceManager.getInstance();
        CharacterResource charaRes = (CharacterResource)obj;
        charaRes.resHdl = resHdl;
        charaRes.prefab = resMgr.getAsset<UnityEngine.GameObject>(charaRes.resHdl, charaInfo.charPrefab);
        // The prefab is looked up in the character's own pack by the name in its info; when it is
        // missing, the method returns without building a pooled model.
        if (charaRes.prefab == null) { return; }

        // One model per character is built up front, reset and parked under this transform, so the
        // first lend needs no creation.
        Player.CharacterModel model = new Player.CharacterModel(characterId);
        model.create(charaRes.prefab);
        model.resetContent();
        model.setContentParent(transform);
        charaRes.model = model;
        // Writing back is required because charaRes is an unboxed copy.
        _charaResources[characterId] = charaRes;
    }

    protected override void resetInternal()
    {
        base.resetInternal();

        // The state machine is cleared first, so no init stage runs against the content released
        // below.
        _fsm.clearAll();
        // Character handles are unloaded and pooled models destroyed here. The common pack is
        // unloaded below.
        ResourceManager charaResMgr = ResourceManager.getInstance();
        foreach (CharacterResource charaRes in _charaResources.Values)
        {
            if (charaRes.model != null) { charaRes.model.destroyContent(); }
            if (charaRes.resHdl != null && charaResMgr != null) { charaResMgr.unload(charaRes.resHdl); }
        }
        // Unlike OnDestroy, the table object is kept and only emptied.
        _charaResources.Clear();

        for (int i = 0; i < _tmpPlayerEffPrefabs.Length; ++i)
        {
            _tmpPlayerEffPrefabs[i] = null;
        }
        for (int i = 0; i < _playerEffects.Length; ++i)
        {
            // Pooled effects are destroyed here before their slots are cleared, as in OnDestroy.
            if (_playerEffects[i] != null) { _playerEffects[i].destroyContent(); }
            _playerEffects[i] = null;
        }
        _tmpPlayerSkillAssets = null;
        _playerSkillAssets.Clear();

        if (_bomb != null)
        {
            _bomb.destroy();
            _bomb = null;
        }
        if (_fire != null)
        {
            _fire.destroy();
            _fire = null;
        }
        if (_item != null)
        {
            _item.destroy();
            _item = null;
        }
        ResourceManager resMgr = ResourceManager.getInstance();
        if (resMgr != null)
        {
            // The common pack handle is unloaded when a manager exists and is cleared either way.
            resMgr.unload(_cmnBtlResHdl);
        }
        _cmnBtlResHdl = null;
    }

    /// <summary>
    /// Manager's init sequence, stepped from Update.
    /// </summary>
    private FsmSystem _fsm = new FsmSystem();
    private CharacterResourceLoader _charaResLoader = new CharacterResourceLoader();
    private IHandle _cmnBtlResHdl;
    /// <summary>
    /// Maps each CharacterID to a boxed CharacterResource; null until entryLoadRes runs and again
    /// after OnDestroy.
    /// </summary>
    private System.Collections.Hashtable _charaResources;
    /// <summary>
    /// One slot per PLAYER_EFFECT_NAMES entry, filled only while createPlayerEffects runs.
    /// </summary>
    private UnityEngine.GameObject[] _tmpPlayerEffPrefabs = new UnityEngine.GameObject[18];
    /// <summary>
    /// Pool of effect sets, sized by PLAYER_SKILL_ASSETS_BUFFER_COUNT to 8 slots.
    /// </summary>
    private IContent[] _playerEffects = new IContent[PLAYER_SKILL_ASSETS_BUFFER_COUNT];
    /// <summary>
    /// Number of effect sets built so far; lets execCreatePlayerEffects resume across frames.
    /// </summary>
    private int _createdPlayerEffects;
    /// <summary>
    /// Slot count used both by the effect pool and by each skill asset pool.
    /// </summary>
    private const int PLAYER_SKILL_ASSETS_BUFFER_COUNT = 8; // プレイヤースキルアセットバッファ数
    private AbstractPlayerSkillAssets[] _tmpPlayerSkillAssets;
    /// <summary>
    /// Pools of instantiated skill assets keyed by playerSkillAssetsKey, each with 8 slots.
    /// </summary>
    private Dictionary<string, IPlayerSkillAssets[]> _playerSkillAssets = new Dictionary<string, IPlayerSkillAssets[]>();
    /// <summary>
    /// Position of the next template to build in execCreatePlayerSkillAssets.
    /// </summary>
    private int _createdPlayerSkills;
    private Bomb.CreateInfo _bombCreateInfo = new Bomb.CreateInfo();
    private BombController _bomb;
    private FireController _fire;
    private Item.CreateInfo _itemCreateInfo = new Item.CreateInfo();
    private ItemController _item;

    /// <summary>
    /// Effect prefab names, in the order their prefabs are passed to CommonEffects.create.
    /// </summary>
    private static readonly string[] PLAYER_EFFECT_NAMES = new string[]
    {
        "eff_get001",
        "eff_get002",
        "eff_crs000",
        "eff_get003",
        "eff_get004",
        "eff_crs001",
        "eff_rsp000",
        "eff_dea000",
        "eff_ply001",
        "eff_ply002",
        "eff_exp001",
        "eff_spc001",
        "eff_spc001_2",
        "eff_ply005",
        "eff_spc006_2",
        "eff_spc010_2",
        "eff_spc010_3",
        "eff_spc009"
    };
}
