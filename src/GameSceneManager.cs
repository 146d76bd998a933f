/*
 * Runs whole-scene transitions and additive scene loading for the game. A state machine, stepped
 * every frame by Update, loads the common pack and builds the fade overlay, then waits until
 * moveScene stores a target name, closes the screen, loads that scene and returns to waiting.
 * Additive scenes are loaded and unloaded by coroutines on a worker in batches of two. They are
 * tracked in a hashtable keyed by pack and file name, and callers poll isLoaded or isUnloaded with
 * the handles they get back. The machine has no states until init registers them, and the
 * save-data listener callbacks show the save icon during data access.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// シーン管理クラス
/// </summary>
public class GameSceneManager : SingletonBaseWithGameObject<GameSceneManager>, SaveDataManager.IDataAccessListener
{
	/// <summary>内部状態</summary>
	private struct State
	{
		/// <summary>初期化中</summary>
		public int INIT;
		/// <summary>リソース読み込み中</summary>
		public int LOAD_RES;
		/// <summary>待機</summary>
		public int WAIT;
		/// <summary>フェードアウト</summary>
		public int FADE_OUT;
		/// <summary>ロード中</summary>
		public int LOAD_SCENE;
	}

	/// <summary>
	/// Holds the ids returned by _fsm.add in init; every field is zero until init runs.
	/// </summary>
	private State STATE;

	/// <summary>
	/// 追加ロードのシーン情報
	/// </summary>
	public struct LoadAdditiveSceneInfo
	{
		/// <summary>
		/// packName is the resource pack loaded before the scene, and fileName is the scene name
		/// given to LoadSceneAsync.
		/// </summary>
		public string packName;
		public string fileName;
	}

	/// <summary>シーン単位のハンドル</summary>
	private class Handle : IHandle
	{
		/// <summary>
		/// Built by getKey as packName + "_" + fileName and used to index _loadAdditiveScenes, so a
		/// second request for the same pair overwrites the first entry.
		/// </summary>
		public string key = string.Empty;
		public string packName = string.Empty;
		public string fileName = string.Empty;
	}

	/// <summary>シーン制御クラス</summary>
	private class Scene
	{
		/// <summary>管理シーン</summary>
		private UnityEngine.SceneManagement.Scene _scene;
		/// <summary>パック名</summary>
		private string _packName = string.Empty;
		/// <summary>シーン名</summary>
		private string _sceneName = string.Empty;

		/// <summary>読み込み完了したか</summary>
		public bool isLoaded
		{
			// _scene is assigned only at the end of load, so this stays false until the additive
			// load has finished.
			get { return _scene.isLoaded; }
		}
		/// <summary>アンロードが完了したか</summary>
		public bool isUnloaded
		{
			// Set only when unload runs to completion; it stays false if unload returns early.
			get { return _isUnloaded; }
		}

		/// <summary>リソース</summary>
		private IHandle _resHdl;
		/// <summary>アンロードしているか</summary>
		private bool _isUnloaded;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="packName">パック名</param>
		/// <param name="sceneName">シーン名</param>
		public Scene(string packName, string sceneName)
		{
			_packName = packName;
			_sceneName = sceneName;
		}

		/// <summary>
		/// シーンをアクティブに
		/// </summary>
		public bool setActive()
		{
			// Unity returns false here if load has not yet assigned a loaded scene.
			return SceneManager.SetActiveScene(_scene);
		}

		/// <summary>
		/// ロード
		/// </summary>
		public IEnumerator load()
		{
			// The scene load starts only after the pack reports loaded, polled once per frame.
			ResourceManager resMgr = ResourceManager.getInstance();
			_resHdl = resMgr.load(_packName);
			while(resMgr.isLoaded(_resHdl) == false) { yield return null; }

			// Additive mode leaves the main scene and other additive scenes open.
			AsyncOperation asyncOp = SceneManager.LoadSceneAsync(_sceneName, LoadSceneMode.Additive);
			while(asyncOp.isDone == false) { yield return null; }

			// The scene struct is looked up by name only after the async load has finished.
			_scene = SceneManager.GetSceneByName(_sceneName);
		}

		/// <summary>
		/// アンロード
		/// </summary>
		public IEnumerator unload()
		{
			// Returning here skips releasing the pack and leaves _isUnloaded false.
			if(_scene.isLoaded == false) {
				yield break;
			}

			AsyncOperation asyncOp = SceneManager.UnloadSceneAsync(_sceneName);
			// Unity returns null when the scene cannot be unloaded; the pack handle is then kept.
			if(asyncOp == null) {
				yield break;
			}
			
			while(asyncOp.isDone == false) { yield return null; }

			// The pack is released only after the scene has finished unloading.
			ResourceManager resMgr = ResourceManager.getInstance();
			if(resMgr != null && _resHdl != null){
				resMgr.unload(_resHdl);
				_resHdl = null;
			}
			_isUnloaded = true;
		}

		public GameObject[] getRootGameObjects()
		{
			return _scene.GetRootGameObjects();
		}

		public int getRootGameObjectCount()
		{
			return _scene.rootCount;
		}
	}

	/// <summary>
	/// States are registered in init; entryInit and executeLoadResource call next, while later
	/// transitions name their target through setState.
	/// </summary>
	private FsmSystem _fsm = new FsmSystem();
	/// <summary>1周期に読み込む追加シーンの数</summary>
	private const int SIMULTANEOUS_READ_MAX = 2;

	/// <summary>リソース</summary>
	private IHandle _resHdl;
	/// <summary>フェード管理</summary>
	private GameObject _fadeGo;
	/// <summary>シーン遷移管理</summary>
	private SceneTransition _sceneTransition;
	/// <summary>ロード中のアイコン</summary>
	private LoadIcons _loadIcon;
	/// <summary>セーブ中のアイコン</summary>
	private SaveIcon _saveIcon;
	/// <summary>前のシーン名</summary>
	private string _prevSceneName = string.Empty;
	/// <summary>次のシーン名</summary>
	private string _nextSceneName = string.Empty;
	/// <summary>ロード管理</summary>
	private AsyncOperation _asyncOp;
	/// <summary>メインのシーン</summary>
	private UnityEngine.SceneManagement.Scene _mainScene;
	/// <summary>追加シーン管理</summary>
	private CoroutineWorker _worker = new CoroutineWorker();
	/// <summary>追加シーンのリスト</summary>
	private Hashtable _loadAdditiveScenes = new Hashtable();
	/// <summary>遷移タイプ</summary>
	private SceneTransition.TransitionType _changeType = SceneTransition.TransitionType.FADE;
	/// <summary>Tipsの表示対象</summary>
	private string _tipsLocale = string.Empty;
	/// <summary>Tipsデータ</summary>
	private TipsDataTable _tipsDataTable;
	/// <summary>Tips</summary>
	private Tips _tips;

	public MoveSceneParam param = default(MoveSceneParam);

	public bool isWait
	{
		// True while the machine idles in WAIT; false during startup, fade-out and scene loading.
		get { return _fsm.isState(STATE.WAIT); }
	}

	public bool isFade
	{
		// Update advances the transition only while this is true.
		get { return _sceneTransition != null && _sceneTransition.isEnd() == false; }
	}

	/// <summary>
	/// セーブアイコンが表示状態か
	/// </summary>
	public bool isDispSaveIcon
	{
		get
		{
			if(_saveIcon == null) {
				return false;
			}
			return _saveIcon.gameObject.activeSelf;
		}
	}

	/// <summary>
	/// フェードのカラー
	/// </summary>
	private static readonly Color HIDE_COLOR = new Color(0.0f,0.0f,0.0f,0.0f);
	/// <summary>
	/// Fades run between black at alpha 0 (clear) and black at alpha 1 (opaque).
	/// </summary>
	private static readonly Color SHOW_COLOR = new Color(0.0f,0.0f,0.0f,1.0f);
	public const float DEFAULT_FADE_DURATION = 0.5f;

	public string prevSceneName
	{
		get { return _prevSceneName; }
	}

	public string mainSceneName
	{
		// During a load this reads the reset default scene, not the previous one.
		get { return _mainScene.name; }
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void init()
	{
		param.init();

		// The capacity of 5 matches the five states added below.
		_fsm.init(5);
		STATE.INIT = _fsm.add(new FsmState("init", entryInit));
		STATE.LOAD_RES = _fsm.add(new FsmState("loadRes", entryLoadResource, executeLoadResource));
		STATE.WAIT = _fsm.add(new FsmState("wait", entryWait, executeWait));
		STATE.FADE_OUT = _fsm.add(new FsmState("fadeOut", entryFadeOut, executeFadeOut));
		STATE.LOAD_SCENE = _fsm.add(new FsmState("loadScene", entryLoadScene, executeLoadScene, exitLoadScene));
		// Steps the machine once at once: INIT's entry calls next, so pack loading starts without
		// waiting for Update.
		_fsm.execute();
	}

	/// <summary>
	/// 画面遷移させます。
	/// </summary>
	public void moveScene(string nextSceneName, SceneTransition.TransitionType type = SceneTransition.TransitionType.FADE)
	{
		// executeWait polls this name, and the machine is stepped right away rather than at the
		// next Update.
		_nextSceneName = nextSceneName;
		_changeType = type;

		if(_sceneTransition != null){
			_sceneTransition.setMode(type);
		}
		_fsm.execute();
	}

	/// <summary>
	/// Tipsの表示文字を選定します
	/// </summary>
	/// <param name="key"></param>
	public void setTipsText(string key)
	{
		// Needs _tipsDataTable, which is assigned only once LOAD_RES has loaded the common pack.
		TipsDataTable.TipsData tipsData = _tipsDataTable.findByTipsKey(key);
		if(tipsData == null){
			return;
		}

		string[] localeKeys = tipsData.localeKeys;
		if(localeKeys == null){
			return;
		}

		// Picks one locale key at random; it is shown when the loading icon next turns on.
		int index = RandomManager.getInstance().range(0, localeKeys.Length);
		_tipsLocale = localeKeys[index];
	}

	/// <summary>
	/// 指定シーンを非同期で追加ロードします。
	/// </summary>
	public IHandle loadAdditive(LoadAdditiveSceneInfo sceneInfo)
	{
		// Returns null while earlier work is pending, so callers must check for null and retry.
		if(_worker.isEmpty == false){ return null; }

		// The handle returns at once, but its Scene is registered only when the coroutine runs, so
		// isLoaded is false until then.
		Handle sceneHdl = new Handle(){key = getKey(sceneInfo), packName = sceneInfo.packName, fileName = sceneInfo.fileName,};
		_worker.setWork(loadRequest(sceneHdl));
		return sceneHdl;
	}

	public IHandle[] loadAdditive(params LoadAdditiveSceneInfo[] sceneInfos)
	{
		// Returns null for null input or a busy worker; an empty array gives an empty handle
		// array.
		if(sceneInfos == null){ return null; }
		if(_worker.isEmpty == false){ return null; }

		IHandle[] sceneHdls = new IHandle[sceneInfos.Length];
		for(int i = 0; i < sceneInfos.Length; ++i) {
			Handle sceneHdl = new Handle(){ key = getKey(sceneInfos[i]), packName = sceneInfos[i].packName, fileName = sceneInfos[i].fileName,};
			sceneHdls[i] = sceneHdl;
		}
		_worker.setWork(loadRequest(sceneHdls));
		return sceneHdls;
	}

	/// <summary>
	/// ロードし終わったか
	/// </summary>
	public bool isLoaded(IHandle hdl)
	{
		// Handles not made here, or keys not yet registered, report not loaded.
		Scene scene = getScene(hdl);
		if(scene == null){ return false; }
		return scene.isLoaded;
	}

	public bool isLoaded(IHandle[] hdls)
	{
		// A null array gives false, but an empty array gives true because the loop never runs.
		if(hdls == null){ return false; }

		for(int i = 0; i < hdls.Length; ++i) {
			if(isLoaded(hdls[i]) == false){ return false; }
		}
		return true;
	}

	/// <summary>
	/// 指定シーンを非同期でアンロードします。
	/// </summary>
	public void unload(IHandle hdl)
	{
		// Dropped silently while the worker is busy; the caller gets no signal.
		if(_worker.isEmpty == false){ return; }

		_worker.setWork(unloadRequest(hdl));
	}

	public void unload(IHandle[] hdls)
	{
		if(_worker.isEmpty == false){ return; }

		_worker.setWork(unloadRequest(hdls));
	}

	/// <summary>
	/// アンロードが終わったか
	/// </summary>
	public bool isUnloaded(IHandle hdl)
	{
		Scene scene = getScene(hdl);
		// An unknown key counts as unloaded, so once unloadRequest removes an entry this returns
		// true even if Scene.unload returned early.
		if(scene == null){ return true; }
		return scene.isUnloaded;
	}

	public bool isUnloaded(IHandle[] hdls)
	{
		// A null array gives false, but an empty array gives true.
		if(hdls == null){ return false; }

		for(int i = 0; i < hdls.Length; ++i) {
			if(isUnloaded(hdls[i]) == false){ return false; }
		}
		return true;
	}

	/// <summary>
	/// アクティブなシーンを設定する。
	/// </summary>
	public bool setActive(IHandle hdl)
	{
		if(hdl == null){ return false; }

		Scene scene = getScene(hdl);
		if(scene == null){ return false; }
		return scene.setActive();
	}

	/// <summary>
	/// デフォルトのシーンのアクティブにする。
	/// </summary>
	public bool setActiveDefaultScene()
	{
		// Fails while a scene is loading, because _mainScene is then reset to default.
		return SceneManager.SetActiveScene(_mainScene);
	}

	/// <summary>
	/// 開始
	/// </summary>
	public void open(SceneTransition.TransitionType type = SceneTransition.TransitionType.SAME_CLOSE, float duration = DEFAULT_FADE_DURATION, bool fromCurrent = false)
	{
		// Hides the loading icon and clears tips before any opening animation.
		setActiveLoadingIcon(false);

		// SAME_CLOSE mirrors the last close type; for example, after close(SLIDE), open() slides
		// in.
		if(type == SceneTransition.TransitionType.SAME_CLOSE){
			type = _changeType;
		}

		switch(type) {
		case SceneTransition.TransitionType.FADE:
			// Goes from opaque to clear; with fromCurrent it starts from the overlay's present
			// color instead.
			fade(SHOW_COLOR, HIDE_COLOR, duration, fromCurrent);
			break;
		case SceneTransition.TransitionType.SLIDE:
			if(_sceneTransition != null){
				_sceneTransition.slideIn();
			}
			break;
		}
	}

	/// <summary>
	/// 閉じる
	/// </summary>
	public void close(SceneTransition.TransitionType type, float duration = DEFAULT_FADE_DURATION, bool fromCurrent = false)
	{
		// Stored so that a later open with SAME_CLOSE mirrors this close.
		_changeType = type;

		switch(type) {
		case SceneTransition.TransitionType.FADE:
			fade(HIDE_COLOR, SHOW_COLOR, duration, fromCurrent);
			break;
		case SceneTransition.TransitionType.SLIDE:
			if(_sceneTransition != null){
				// The FADE branch sets its mode inside fade, and this branch sets SLIDE before
				// sliding out.
				_sceneTransition.setMode(SceneTransition.TransitionType.SLIDE);
				_sceneTransition.slideOut();
			}
			break;
		}
	}

	/// <summary>
	/// シーン遷移をリセットする
	/// </summary>
	public void resetTransition()
	{
		// Before the overlay exists this returns without hiding the loading icon either.
		if(_sceneTransition == null){
			return;
		}
		_sceneTransition.reset();
		setActiveLoadingIcon(false);
	}

	public void onStartDataAccess()
	{
		// The save icon stays shown from the start of a data access until its end.
		setActiveSaveIcon(true);
	}

	public void onEndDataAccess()
	{
		setActiveSaveIcon(false);
	}

	public GameObject getRootObj(IHandle hdl, int index){
		Scene scene = getScene(hdl);
		if(scene == null){ return null; }

		GameObject[] roots = scene.getRootGameObjects();
		// An out-of-range index returns null instead of throwing.
		if(roots == null || roots.isValidIndex(index) == false){ return null; }

		return roots[index];
	}

	public GameObject findRootObj(IHandle hdl, string rootObjectName){
		Scene scene = getScene(hdl);
		if(scene == null){ return null; }

		GameObject[] roots = scene.getRootGameObjects();
		if(roots == null){ return null; }

		// Returns the first root whose name matches exactly, skipping null entries.
		for(int i = 0; i < roots.Length; ++i) {
			GameObject go = roots[i];
			if(go == null || go.name != rootObjectName){ continue; }

			return go;
		}
		return null;

	}

	public int getRootObjCount(IHandle hdl){
		Scene scene = getScene(hdl);
		// Returns 0 for an unknown handle, the same as for a scene with no roots.
		if(scene == null){ return 0; }

		return scene.getRootGameObjectCount();
	}

	/// <summary>
	/// ローディングのアイコンを表示できる状態にする
	/// Trueにした時はTipsの内容も表示する
	/// </summary>
	public void setActiveLoadingIcon(bool isActive)
	{
		// Without the overlay nothing happens and any chosen tips key is kept.
		if(_loadIcon == null){ return; }
		_loadIcon.setActive(isActive);

		// The icon toggles even without tips; turning it off clears the key, so each load needs a
		// fresh setTipsText.
		if(string.IsNullOrEmpty(_tipsLocale)){ return; }

		if(isActive){
			showTips(_tipsLocale);
		}
		else{
			hideTips();
			_tipsLocale = string.Empty;
		}
	}

	public void showTips(string localeKey)
	{
		if(_tips == null){ return; }
		_tips.show(localeKey);
	}

	public void hideTips()
	{
		if(_tips == null){ return; }
		_tips.hide();
	}

	#region private methods

	/// <summary>
	/// 開始（MonoBehaviour）
	/// </summary>
	private void Awake()
	{
		// Starts the worker on this MonoBehaviour so that queued coroutines can run.
		_worker.start(this);
	}

	/// <summary>
	/// 破棄（MonoBehaviour）
	/// </summary>
	protected override void OnDestroy()
	{
		// Stops pending additive work before releasing the common pack; base teardown runs last.
		_worker.stop(this);

		ResourceManager resMgr = ResourceManager.getInstance();
		if(resMgr != null && _resHdl != null){
			resMgr.unload(_resHdl);
			_resHdl = null;
		}

		base.OnDestroy();
	}

	/// <summary>
	/// 更新
	/// </summary>
	private void Update()
	{
		// Steps the state machine every frame; the transition's own update runs only while it is
		// active.
		_fsm.execute();

		if(_sceneTransition != null && isFade) {
			_sceneTransition.update();
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="fsm"></param>
	private void entryInit(FsmSystem fsm)
	{
		fsm.next();
	}

	/// <summary>
	/// リソースを読み込む
	/// </summary>
	private void entryLoadResource(FsmSystem fsm)
	{
		ResourceManager resMgr = ResourceManager.getInstance();
		// This pack supplies the TipsDataTable asset and the "Fade" prefab used in the steps that
		// follow.
		_resHdl = resMgr.load("common_pack");
	}

	/// <summary>
	/// リソースを読み込み中
	/// </summary>
	/// <param name="fsm"></param>
	private FsmSystem.ACTION executeLoadResource(FsmSystem fsm)
	{
		ResourceManager resMgr = ResourceManager.getInstance();
		// Stays in LOAD_RES, polled each frame, until the pack is ready.
		if(resMgr.isLoaded(_resHdl) == false) {
			return FsmSystem.ACTION.END;
		}

		// The table and the overlay are both ready before WAIT, so a moveScene call made earlier
		// is only stored until then.
		_tipsDataTable = resMgr.getAsset<TipsDataTable>(_resHdl, "TipsDataTable");
		if(_tipsDataTable != null){
			_tipsDataTable.initTable();
		}

		createTransition();
		fsm.next();
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// 待機開始
	/// </summary>
	/// <param name="fsm"></param>
	private void entryWait(FsmSystem fsm)
	{
	}

	/// <summary>
	/// 待機
	/// </summary>
	/// <param name="fsm"></param>
	private FsmSystem.ACTION executeWait(FsmSystem fsm)
	{
		// Idles until moveScene stores a target name.
		if(string.IsNullOrEmpty(_nextSceneName)) {
			return FsmSystem.ACTION.END;
		}
		fsm.setState(STATE.FADE_OUT);
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// フェードアウト開始
	/// </summary>
	/// <param name="fsm"></param>
	private void entryFadeOut(FsmSystem fsm)
	{
		// Closes from the overlay's current color, so an unfinished open continues without a jump,
		// using the default duration.
		close(_changeType, fromCurrent:true);
	}

	/// <summary>
	/// フェードアウト中
	/// </summary>
	/// <param name="fsm"></param>
	private FsmSystem.ACTION executeFadeOut(FsmSystem fsm)
	{
		// With no transition, this goes straight to LOAD_SCENE.
		if(_sceneTransition != null && _sceneTransition.isEnd() == false) {
			return FsmSystem.ACTION.END;
		}
		fsm.setState(STATE.LOAD_SCENE);
		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// シーンロード開始
	/// </summary>
	/// <param name="fsm"></param>
	private void entryLoadScene(FsmSystem fsm)
	{
		if(string.IsNullOrEmpty(_nextSceneName)) {
			// Guards against the name being cleared between the fade-out and this entry.
			fsm.setState(STATE.WAIT);
			return;
		}

		ResourceManager resMgr = ResourceManager.getInstance();
		resMgr.clean();

		// Records the outgoing scene for prevSceneName, then resets the main scene until
		// exitLoadScene resolves the new one.
		_prevSceneName = _mainScene.name;
		_mainScene = default(UnityEngine.SceneManagement.Scene);
		// Default single mode replaces the currently open scenes.
		_asyncOp = SceneManager.LoadSceneAsync(_nextSceneName);

		// Shows the loading icon and any chosen tips; open hides them again.
		setActiveLoadingIcon(true);
	}

	/// <summary>
	/// シーンロード中
	/// </summary>
	/// <param name="fsm"></param>
	private FsmSystem.ACTION executeLoadScene(FsmSystem fsm)
	{
		// If no load was started, next is used to advance.
		if(_asyncOp == null) {
			fsm.next();
			return FsmSystem.ACTION.CONTINUE;
		}

		if(_asyncOp.isDone == false) {
			return FsmSystem.ACTION.END;
		}

		// Returns to WAIT; exitLoadScene runs when the state is left.
		fsm.setState(STATE.WAIT);

		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// シーンの読み込みが終了
	/// </summary>
	/// <param name="fsm"></param>
	private void exitLoadScene(FsmSystem fsm)
	{
		// Resolves the new main scene by name, then clears the operation and the name so WAIT
		// idles again.
		_mainScene = SceneManager.GetSceneByName(_nextSceneName);
		_asyncOp = null;
		_nextSceneName = string.Empty;

		// The second Collect reclaims objects released by finalizers that ran after the first
		// pass.
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
	}

	private void createTransition()
	{
		ResourceManager resMgr = ResourceManager.getInstance();
		// Each step returns quietly if its piece is missing and leaves later fields null; for
		// example, with no SceneTransition the icons and tips stay null as well.
		GameObject go = resMgr.getAsset<GameObject>(_resHdl, "Fade");
		if(go == null) {
			return;
		}

		_fadeGo = GameObject.Instantiate(go) as GameObject;
		if(_fadeGo == null) {
			return;
		}
		// As a child of this object it is destroyed along with this object's hierarchy.
		_fadeGo.transform.SetParent(transform);
		_sceneTransition = _fadeGo.GetComponentInChildren<SceneTransition>();
		if(_sceneTransition == null) {
			return;
		}
		// The overlay starts transparent.
		_sceneTransition.setColor(HIDE_COLOR);

		// Passing true also finds inactive icons; Tips is searched among active objects only.
		_loadIcon = _fadeGo.GetComponentInChildren<LoadIcons>(true);
		_saveIcon = _fadeGo.GetComponentInChildren<SaveIcon>(true);
		_tips = _fadeGo.GetComponentInChildren<Tips>();
		if(_tips != null){
			_tips.hide();
		}
	}

	/// <summary>
	/// シーン読み込みリクエスト
	/// </summary>
	private IEnumerator loadRequest(params IHandle[] sceneHdls)
	{
		if(sceneHdls == null) {
			yield break;
		}

		ResourceManager resMgr = ResourceManager.getInstance();
		if(resMgr == null) {
			yield break;
		}

		// Example with 3 handles: the first batch registers 0 and 1, runs 0's load to the end and
		// then 1's, and the second batch handles 2.
		for(int i = 0; i < sceneHdls.Length; i += SIMULTANEOUS_READ_MAX) {
			// 1周期の分の個数をロードするようにする
			IEnumerator[] itrs = new IEnumerator[SIMULTANEOUS_READ_MAX];
			for(int t = 0; t < SIMULTANEOUS_READ_MAX; ++t) {
				int index = i + t;
				if(index >= sceneHdls.Length){ continue; }
				Handle hdl = sceneHdls[index] as Handle;
				if(hdl == null){ continue; }

				Scene scene = new Scene(hdl.packName, hdl.fileName);
				// Registered before loading, so isLoaded can find the entry while it is still
				// false.
				_loadAdditiveScenes[hdl.key] = scene;

				itrs[t] = scene.load();
			}

			for(int t = 0; t < itrs.Length; ++t) {
				IEnumerator itr = itrs[t];
				if(itr == null){ continue; }

				// Drives the child iterator inline and passes its yields up to the worker.
				while(itr.MoveNext()){ yield return itr.Current; }
			}
		}
	}

	/// <summary>
	/// シーンアンロードリクエスト
	/// </summary>
	/// <param name="sceneHdls"></param>
	private IEnumerator unloadRequest(params IHandle[] sceneHdls)
	{
		if(sceneHdls == null) {
			yield break;
		}

		for(int i = 0; i < sceneHdls.Length; i += SIMULTANEOUS_READ_MAX) {
			// 同じ数アンロード
			IEnumerator[] itrs = new IEnumerator[SIMULTANEOUS_READ_MAX];
			for(int t = 0; t < SIMULTANEOUS_READ_MAX; ++t) {
				int index = i + t;
				if(index >= sceneHdls.Length){ continue; }
				// Handles with no registered scene are skipped.
				Scene scene = getScene(sceneHdls[index]);
				if(scene == null) { continue; }

				itrs[t] = scene.unload();
			}

			for(int t = 0; t < itrs.Length; ++t) {
				IEnumerator itr = itrs[t];
				if(itr == null){ continue; }

				while(itr.MoveNext()){ yield return itr.Current; }
			}

			// アンロードしたシーンをリストから削除
			for(int t = 0; t < SIMULTANEOUS_READ_MAX; ++t) {
				int index = i + t;
				if(index >= sceneHdls.Length){ continue; }
				Handle hdl = sceneHdls[index] as Handle;
				if(hdl == null){ continue; }

				if(_loadAdditiveScenes.Contains(hdl.key)) {
					_loadAdditiveScenes.Remove(hdl.key);
				}
			}
		}
	}

	private Scene getScene(IHandle hdl)
	{
		Handle loadHdl = hdl as Handle;
		// An IHandle that is not a Handle from this class, or an unknown key, gives null.
		if(loadHdl == null || _loadAdditiveScenes.Contains(loadHdl.key) == false) {
			return null;
		}

		return _loadAdditiveScenes[loadHdl.key] as Scene;
	}

	private string getKey(LoadAdditiveSceneInfo loadAdditiveSceneInfo)
	{
		// For example, pack "a" and file "b" give the key "a_b".
		return loadAdditiveSceneInfo.packName + "_" + loadAdditiveSceneInfo.fileName;
	}

	/// <summary>
	/// セーブアイコンをアクティブに
	/// </summary>
	/// <param name="isActive"></param>
	private void setActiveSaveIcon(bool isActive)
	{
		// Without the overlay there is no icon, so data access is not shown.
		if(_saveIcon == null) {
			return;
		}

		if(isActive) {
			_saveIcon.disp();
		}
		else {
			_saveIcon.undisp();
		}
	}

	/// <summary>
	/// フェード処理
	/// </summary>
	/// <param name="startColor"></param>
	/// <param name="targetColor"></param>
	/// <param name="duration"></param>
	/// <param name="fromCurrent"></param>
	private void fade(Color startColor, Color targetColor, float duration, bool fromCurrent)
	{
		// Fades are ignored until LOAD_RES has built the overlay.
		if(_sceneTransition == null){ return; }

		_sceneTransition.setMode(SceneTransition.TransitionType.FADE);
		if(fromCurrent){
			_sceneTransition.lerpFromCurrent(targetColor, duration);
		}
		else{
			_sceneTransition.lerp(startColor, targetColor, duration);
		}
	}

	/// <summary>
	/// リセット
	/// </summary>
	protected override void resetInternal()
	{
		// Clears the state machine, drops the overlay references, destroys the overlay immediately
		// and releases the pack; init must then register the states again.
		base.resetInternal();

		_fsm.clearAll();
		_sceneTransition = null;
		_loadIcon = null;
		_saveIcon = null;
		_loadAdditiveScenes.Clear();
		if(_tipsDataTable != null){
			_tipsDataTable.destroyTable();
			_tipsDataTable = null;
		}
		_tips = null;

		if(_fadeGo != null) {
			Object.DestroyImmediate(_fadeGo);
			_fadeGo = null;
		}

		ResourceManager resMgr = ResourceManager.getInstance();
		if(resMgr != null) {
			resMgr.unload(_resHdl);
		}
		_resHdl = null;
	}
	#endregion
}
