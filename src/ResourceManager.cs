/*
 * Loads encrypted asset bundles and shares them by reference count. The manifest is read first and
 * active variant names are mapped; until it exists, load and unload do nothing. load returns a
 * handle, creates or revives a Resource, loads its dependencies through load and queues a request.
 * Update hands queued Resources to _worker one at a time. unload queues an unload at zero count,
 * parks the Resource in _delResources and releases its dependencies; clean later prunes that table
 * and calls Unity's unused-asset cleanup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResourceManager : SingletonBaseWithGameObject<ResourceManager>
{
    private AssetBundleManifest _manifest = null;
    private string _baseDir;
    private string[] _activeVariants;
    private Hashtable _dependencies = new Hashtable();
    private Hashtable _resources = new Hashtable();
    private Hashtable _delResources = new Hashtable();
    private Hashtable _variants = new Hashtable();
    /// <summary>
    /// A Resource is enqueued once per request call, so the same Resource can sit in the queue
    /// several times.
    /// </summary>
    Queue<Resource> _requests = new Queue<Resource>();
    CoroutineWorker _worker = new CoroutineWorker();
    CoroutineWorker _cleanWorker = new CoroutineWorker();

    /// <summary>
    /// True while a queued request, the manifest routine or a clean pass is still running.
    /// </summary>
    public bool isWorking { get { return !_worker.isEmpty || !_cleanWorker.isEmpty; } }

    public void init(string baseDir, params string[] activeVariants)
    {
        _baseDir = baseDir;
        _activeVariants = activeVariants;
    }
    public void loadManifest(string managedPath)
    {
        // Ignored, not deferred, while any request is being processed, so the caller must check
        // isLoadedManifest and retry.
        if (!_worker.isEmpty) { return; }
        _worker.setWork(loadManifestRoutine(managedPath));
    }
    public bool isLoadedManifest() { return _manifest != null; }
    public void unloadManifest()
    {
        Resources.UnloadAsset(_manifest);
        _manifest = null;
    }

    public IHandle load(string managedPath)
    {
        if (!isLoadedManifest()) { return null; }
        // Swaps in the active variant's bundle name (for example "ui" becomes "ui.hd" when "hd" is
        // active), so that full name becomes the key.
        if (_variants.ContainsKey(managedPath)){ managedPath = _variants[managedPath] as string; }
        Handle h = new Handle() { key = managedPath };
        Resource r = null;
        // A bundle released earlier but not yet cleaned is revived rather than recreated; its
        // dependencies were released on unload, so they are loaded again.
        if (_delResources.ContainsKey(h.key))
        {
            r = _delResources[h.key] as Resource;
            _delResources.Remove(h.key);
            addResourceAndLoadDep(h.key, r, managedPath);
        }
        else
        {
            r = getResource(h);
            if (r == null)
            {
                r = new Resource(_baseDir, managedPath);
                addResourceAndLoadDep(h.key, r, managedPath);
            }
        }
        // The count rises on every call, and a LOAD request is queued each time even if the bundle
        // is already loaded.
        ++r.refCnt;
        loadRequest(r);
        return h;
    }

    public bool isLoaded(IHandle handle)
    {
        var h = handle as Handle;
        Resource r = getResource(h);
        if (r == null) { return false; }
        return r.isLoaded;
    }
    /// <summary>
    /// Unlike isLoaded, an unknown or released handle reports failure here.
    /// </summary>
    public bool isFailed(IHandle handle)
    {
        var h = handle as Handle;
        Resource r = getResource(h);
        if (r == null) { return true; }
        return r.isFailed;
    }
    public void unload(IHandle handle)
    {
        if (!isLoadedManifest()) { return; }
        var h = handle as Handle;
        Resource r = getResource(h);
        if (r == null) { return; }
        --r.refCnt;
        // Only the last release moves the bundle to _delResources and releases each dependency
        // through a recursive unload.
        if (0 < r.refCnt) { return; }
        _delResources.Add(h.key, r);
        _resources.Remove(h.key);
        // The loose flag is false here, so the queued request is always UNLOAD_ALL.
        unloadRequest(r, false);
        if (_dependencies.ContainsKey(h.key))
        {
            IHandle[] ds = _dependencies[h.key] as IHandle[];
            for (int i = 0; i < ds.Length; ++i)
            {
                unload(ds[i]);
            }
            _dependencies.Remove(h.key);
        }
    }

    public void clean()
    {
        // A second clean while one is running is dropped.
        if (!_cleanWorker.isEmpty) { return; }
        _cleanWorker.setWork(cleanUnusedResources());
    }

    public T getAsset<T>(IHandle handle, string assetName) where T : UnityEngine.Object
    {
        var h = handle as Handle;
        var r = getResource(h);
        if (r == null) { return null; }
        return r.getAsset<T>(assetName);
    }
    public string[] getAllAssetNames(IHandle handle)
    {
        var h = handle as Handle;
        var r = getResource(h);
        if (r == null) { return null; }
        return r.getAllAssetNames();
    }
    public float getProgress(IHandle handle)
    {
        var r = getResource(handle as Handle);
        if (r == null) { return 0f; }
        return r.progress;
    }
    public T cloneExcelData<T>(IHandle handle, string assetName) where T : AbstractExcelData<T>
    {
        T data = getAsset<T>(handle, assetName);
        if (data != null) { return data.clone(); }
        // When the asset is missing, callers still get a fresh empty instance rather than null.
        return ScriptableObject.CreateInstance<T>();
    }

    void Awake()
    {
        _worker.start(this);
        _cleanWorker.start(this);
    }
    /// <summary>
    /// Both live and pending-deletion resources are force-unloaded so nothing survives the manager.
    /// </summary>
    protected override void OnDestroy()
    {
        _worker.stop(this);
        _cleanWorker.stop(this);
        _requests.Clear();
        unloadManifest();
        foreach (var it in _resources.Values)
        {
            var r = it as Resource;
            r.forceUnloadAsset();
        }
        _resources.Clear();
        foreach (var it in _delResources.Values)
        {
            var r = it as Resource;
            r.forceUnloadAsset();
        }
        _delResources.Clear();
        _dependencies.Clear();
        base.OnDestroy();
    }

    void Update()
    {
        updateRequest();
    }

    IEnumerator loadManifestRoutine(string managedPath)
    {
        // download asset
        var www = new WWW("file://" + _baseDir + managedPath);
        yield return www;
        // The error is only logged; the routine still tries to decrypt and open whatever bytes
        // arrived.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
        }

        // decrypt & load manifest
        byte[] data = www.bytes;
        // The full path is handed to CryptoUtility.Crypto along with the bytes before they are
        // opened as a bundle.
        data = CryptoUtility.Crypto(_baseDir+managedPath, data, false);
        AssetBundle asset = AssetBundle.LoadFromMemory(data);
        if (asset == null) { yield break; }

        // parse variant
        foreach (var it in asset.GetAllAssetNames())
        {
            // The first asset that loads as an AssetBundleManifest is kept and the rest are
            // skipped.
            AssetBundleRequest r = asset.LoadAssetAsync<AssetBundleManifest>(it);
            while (!r.isDone) { yield return null; }
            AssetBundleManifest m = r.asset as AssetBundleManifest;
            if (m == null) { continue; }
            _manifest = m;
            break;
        }
        if (_manifest != null && _activeVariants != null)
        {
            string[] vs = _manifest.GetAllAssetBundlesWithVariant();
            foreach (var it in vs)
            {
                // A name like "chars/hero.hd" gives file "chars/hero" and variant "hd"; anything
                // after a second dot is ignored.
                string[] r = it.Split('.');
                if (r == null || r.Length < 2) { continue; }
                string file = r[0];
                string ext = r[1];
                int index = System.Array.IndexOf(_activeVariants, ext);
                if (index < 0) { continue; }
                // If several active variants exist for one bundle, the first one the manifest
                // lists wins.
                if (_variants.ContainsKey(file)) { continue; }
                _variants.Add(file, it);
            }
        }
        // Unload(false) frees the bundle but leaves the loaded manifest object usable.
        asset.Unload(false);
    }

    Resource getResource(Handle h)
    {
        if (h == null) { return null; }
        if (!_resources.ContainsKey(h.key)) { return null; }
        return _resources[h.key] as Resource;
    }
    class Handle : IHandle
    {
        public string key = string.Empty;
    }

    void updateRequest()
    {
        if (_requests.Count <= 0) { return; }
        if (_worker.isEmpty)
        {
            // The request is peeked, handed to the worker, then dequeued.
            Resource req = _requests.Peek();
            _worker.setWork(req.calc());
            _requests.Dequeue();
        }
    }
    void loadRequest(Resource r)
    {
        r.request(new Resource.Request() { type = Resource.Request.TYPE.LOAD });
        _requests.Enqueue(r);
        updateRequest();
    }
    void unloadRequest(Resource r, bool loose)
    {
        r.request(new Resource.Request() { type = (loose ? Resource.Request.TYPE.UNLOAD_LOOSE : Resource.Request.TYPE.UNLOAD_ALL) });
        _requests.Enqueue(r);
        updateRequest();
    }
    IEnumerator cleanUnusedResources()
    {
        // wait req queue
        bool wait = true;
        while (wait)
        {
            // Yields before checking, so the scan starts no earlier than the next frame and
            // repeats until no parked Resource has a pending request.
            yield return null;
            wait = false;
            foreach (DictionaryEntry e in _delResources)
            {
                Resource r = e.Value as Resource;
                if (r.hasReq)
                {
                    wait = true;
                    break;
                }
            }
        }
        // reconstruct dictionary
        Hashtable buf = new Hashtable();
        foreach (DictionaryEntry e in _delResources)
        {
            Resource r = e.Value as Resource;
            // Only entries whose isInit is false are kept in the rebuilt table.
            if (!r.isInit) { buf.Add(e.Key, r); }
        }
        _delResources = buf;
        // call unity-api
        yield return Resources.UnloadUnusedAssets();
    }

    void addResourceAndLoadDep(string key, Resource r, string managedPath)
    {
        // The entry is registered before dependencies load, so a dependency that leads back here
        // finds it through getResource instead of recursing again.
        _resources.Add(key, r);
        // load dependencies
        string[] dep = _manifest.GetAllDependencies(managedPath);
        if (dep.Length > 0)
        {
            IHandle[] ds = new IHandle[dep.Length];
            for (int i = 0; i < dep.Length; ++i)
            {
                ds[i] = load(dep[i]);
            }
            // The dependency handles are stored under the parent's key so unload can release
            // exactly these.
            _dependencies.Add(key, ds);
        }
    }
}
