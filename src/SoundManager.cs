/*
 * Wraps the USnd audio library in a Unity singleton component that loads its settings and
 * audio-clip packs through ResourceManager, plays sound effects and drives background music
 * through a request queue and a stack. Settings must be loaded before packs, because loadPacks
 * does nothing until _isLoadedSettings is set. Packs must be unloaded before settings, which is
 * the order resetInternal follows. Loading runs as a coroutine on _loader, and a new load is
 * ignored while one is running. BGM calls only enqueue iterators in an eight-slot ring buffer;
 * Update hands them to _bgmWorker one at a time, so each request, including its fade wait, ends
 * before the next one works on _bgmStack and _bgmCurIndex.
 */
using UnityEngine;
using UnityEngine.Audio;

// サウンドマネージャです.
public class SoundManager : SingletonBaseWithGameObject<SoundManager>
{
	#region var
	// 無効なInstanceIDです.
	public static readonly int	INVALID_ID = (int)USnd.AudioDefine.INSTANCE_ID_ERROR;
	
	// フェードなしの設定です.
	public const float	FADE_NONE		= -1.0f;
	// デフォルトマスターボリューム音量です.
	public const float	DEFAULT_MASTER_VOLUME	= 0.9f;
	
	// 同時に呼ぶことができる最大SE数です.
	private const int	CALLED_SE_MAX	= 256;
	// SEダッキングのフェードのデフォルト時間です.
	private const float	DUCKING_FADE_DEFAULT	= 0.5f;
	
	// BGM要求最大数.
	private const int	BGM_REQUEST_MAX			= 8;
	// BGMスタック最大数です.
	private const int	BGM_STACK_MAX			= 8;
	// BGMスタック無効なIDです.
	private const int	BGM_STACK_INVALID_IDX	= -1;
	// BGMのフェードのデフォルト時間です.
	private const float	BGM_FADE_DEFAULT		= 0.5f;
	
	// 各設定のラベルです.
	public struct CATEGORY
	{
		/// <summary>
		/// Category labels passed to USnd calls such as SetDucking; within this class only BGM is
		/// used, when the BGM routines reset its ducking.
		/// </summary>
		public const string BGM					= "bgm";
		public const string JINGLE				= "jingle";
		
		public const string SE_SYS				= "se_sys";
		public const string SE_ACTION			= "se_action";
		public const string SE_BOM				= "se_bom";
		public const string SE_FOOT				= "se_foot";
		public const string SE_STC				= "se_etc";
		public const string SE_ENEMY			= "se_enemy";
		public const string SE_ONE				= "se_one";
		public const string SE_TWO				= "se_two";
		
		public const string VOICE_WHITE			= "voice_white";
		public const string VOICE_BLACK			= "voice_black";
		public const string VOICE_RED			= "voice_red";
		public const string VOICE_BULE			= "voice_blue";
		public const string VOICE_YELLOW		= "voice_yellow";
		public const string VOICE_GREEN			= "voice_green";
		public const string VOICE_PINK			= "voice_pink";
		public const string VOICE_WATER			= "voice_water";
		
		public const string VOICE_PRETTY		= "voice_pretty";
		public const string VOICE_MAGNET		= "voice_magnet";
		public const string VOICE_GOLEM			= "voice_golem";
		public const string VOICE_PHANTOM		= "voice_phantom";
		public const string VOICE_SEXY			= "voice_sexy";
		public const string VOICE_PLASMA		= "voice_plasma";
		public const string VOICE_BUGLER		= "voice_bugler";
		
		public const string VOICE_GATTAI		= "voice_gattai";
	
		public const string MOVIE				= "movie";
		public const string SE_BOSS				= "se_boss";
		public const string VOICE_ALL			= "voice_all";
	};
	
	// ミキサーの各グループのラベルです.
	public struct MASTER_NAME
	{
		/// <summary>
		/// Master group names for setMasterVolume and getMasterVolume; onLoadedSettings sets every
		/// master name the library reports, not only these three.
		/// </summary>
		public const string BGM		= "BGM";
		public const string SE		= "SE";
		public const string VOICE	= "VOICE";
	};
	
	// 各ラベル設定のラベルテーブル情報です.
	private struct LabelSettingsInfo {
		/// <summary>
		/// Passed as the second argument of LoadBinaryTable when the label table named fName is
		/// read from the settings pack.
		/// </summary>
		public int		lId;	// IDです.
		public string	fName;	// 名前です.
		
		public LabelSettingsInfo(int loadId, string fileName)
		{
			this.lId	= loadId;
			this.fName	= fileName;
		}
	};
	
	// 各ラベル設定のラベルテーブル情報.
	private static readonly LabelSettingsInfo[]	LABEL_SETTINGS_TBL = new LabelSettingsInfo[]
		{
			new LabelSettingsInfo(1, "LabelSettings_BGM"),
			new LabelSettingsInfo(2, "LabelSettings_SE"),
			new LabelSettingsInfo(3, "LabelSettings_Vocie_JP"),
			new LabelSettingsInfo(4, "LabelSettings_Voice_EN"),
			new LabelSettingsInfo(5, "LabelSettings_Movie_JP"),
			new LabelSettingsInfo(6, "LabelSettings_Movie_EN"),
		};
	
	// BGM情報です.
	private struct BGMInfo {
		public string	label;	// ラベルです.
		/// <summary>
		/// Instance id returned by USnd Play; the BGM routines overwrite it each time the label is
		/// played again, so it refers to the latest instance.
		/// </summary>
		public int		id;		// sound manager id.
	};

	// 2Dの共通インターフェイスです.
	public interface IQuasi3DSoundListner {
		// リスナーの位置.
		bool isInMinRolloffRange(Vector3 point, out float distance);
		/// <summary>
		/// setQuasi3DSoundSourcePos uses both checks: a point inside the min range plays at full
		/// volume, otherwise the two out distances give the volume when the point is inside the max
		/// range.
		/// </summary>
		bool isInMaxRolloffRange(Vector3 point, out float distance);
	};
	#endregion
	
	#region field
	/// <summary>
	/// Set by loadSettingsRoutine and kept even when a later setup step fails, so unloadSettings
	/// can still release it.
	/// </summary>
	private IHandle _settingsHdl = null;	// 各設定ファイル群のハンドルです.
	
	// リソースユニットのハッシュです.
	private System.Collections.Hashtable	_packHdls = new System.Collections.Hashtable();
	
	// ローダーのコルーチンです.
	private CoroutineWorker	_loader			= new CoroutineWorker();
	// BGMマネージャのコルーチンワーカーです.
	private CoroutineWorker	_bgmWorker		= new CoroutineWorker();
	// BGM要求群です.
	private System.Collections.IEnumerator[]	_bgmRequests = new System.Collections.IEnumerator[BGM_REQUEST_MAX];
	// 次のメイン計算のBGM要求Indexです.
	private int	_bgmNextCalcIndex			= 0;
	/// <summary>
	/// Write position in _bgmRequests, paired with the read position _bgmNextCalcIndex; both wrap
	/// to 0 at BGM_REQUEST_MAX.
	/// </summary>
	private int	_bgmNextReqIndex			= 0;
	// BGMスタックです.
	private BGMInfo[]	_bgmStack			= new BGMInfo[BGM_STACK_MAX];
	// 現在のBGMスタック配列のIndexです.
	private int	_bgmCurIndex				= BGM_STACK_INVALID_IDX;
	
	// ダッキングされているカテゴリの配列です.
	private System.Collections.Hashtable	_duckingCategories	= new System.Collections.Hashtable();
	
	/// <summary>
	/// Only one listener is held at a time; while it is null, setQuasi3DSoundSourcePos does
	/// nothing.
	/// </summary>
	IQuasi3DSoundListner	_quasi3DSoundListner = null;	// 2Dサウンドのリスナーです.
	
	// コールされたSE配列.
	private System.Collections.Hashtable	_calledSEs	= new System.Collections.Hashtable(CALLED_SE_MAX);
	
	// 一時的なタイマーです.その度に代入して使ってください.
	private float	_tmpTimer				= 0.0f;
	
	// 各設定ファイル群が読み込まれた状態かどうかです.
	private bool	_isLoadedSettings		= false;
	#endregion
	
	#region function
	// ゲームオブジェクトを初期化します.
	public void init()
	{
		// Each call adds another AudioListener to this object, so calling init twice leaves two.
		gameObject.AddComponent<AudioListener>();
	}
	
	// 各設定ファイル群を読み込みます.
	public void loadSettings(string settingName)
	{
		// Ignored once settings are loaded or while _loader still runs a settings or pack routine,
		// so repeated calls never start a second load.
		if(_isLoadedSettings == true)
			return;
		
		if(_loader.isEmpty == false)
			return;
		
		_loader.setWork(loadSettingsRoutine(settingName));
	}
	
	// 各設定ファイル群の読み込みを解除します.
	// パック群の解除後に呼んでください.
	public void unloadSettings()
	{
		if(_settingsHdl != null)
		{
			ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
			
			resMgr.unload(_settingsHdl);
			_settingsHdl = null;
		}
		
		if(USnd.AudioManager.IsInitialized() == true)
			USnd.AudioManager.Terminate();
		
		// unloadPacks returns early once this flag is false, so unloading settings first would
		// leave pack handles in _packHdls unreleased.
		_isLoadedSettings = false;
	}
	
	// 各設定ファイル群が読み込まれているかどうかを返します.
	public bool isLoadedSettings()
	{
		return _isLoadedSettings;
	}
	
	// パック群を読み込みます.
	public void loadPacks(params string[] packManagedPaths)
	{
		if(packManagedPaths == null)
			return;
		
		// Clips are registered into the USnd library, so packs are refused until settings have
		// initialized it, and also while another load runs.
		if(_isLoadedSettings == false)
			return;
		
		if(_loader.isEmpty == false)
			return;
		
		_loader.setWork(loadPacksRoutine(packManagedPaths));
	}
	
	// パック群の読み込みを解除します.
	// 各設定ファイル群の解除前に呼んでください.
	public void unloadPacks(params string[] packManagedPaths)
	{
		if(packManagedPaths == null)
			return;
		
		if(_isLoadedSettings == false)
			return;
		
		if(_loader.isEmpty == false)
			return;
		
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		// Paths never loaded, or still loading, are not yet in _packHdls and are skipped; each
		// clip of a pack is removed from the library by name before its handle is released.
		for(int i = 0; i < packManagedPaths.Length; ++i)
		{
			string packManagedPath = packManagedPaths[i];
			if(_packHdls.ContainsKey(packManagedPath) == true)
			{
				IHandle packHdl = _packHdls[packManagedPath] as IHandle;
				
				string[] assetNames = resMgr.getAllAssetNames(packHdl);
				foreach(string name in assetNames)
				{
					AudioClip clip = resMgr.getAsset<AudioClip>(packHdl, name);
					
					USnd.AudioManager.RemoveAudioClip(clip.name);
				}
				
				resMgr.unload(packHdl);
				
				_packHdls.Remove(packManagedPath);
			}
		}
	}
	
	// パック群が読み込まれているか.
	public bool isLoadedPack(params string[] packManagedPaths)
	{
		// A null or empty list counts as loaded; paths appear only after loadPacksRoutine has
		// finished its whole batch, so this stays false until every pack of that call is
		// registered.
		if(packManagedPaths == null)
			return true;
		
		for(int i = 0; i < packManagedPaths.Length; ++i)
		{
			string packManagedPath = packManagedPaths[i];
			if(_packHdls.ContainsKey(packManagedPath) == false)
				return false;
		}
		
		return true;
	}
	
	// 2DのSEリスナーを登録します.
	public void registerQuasi3DSoundListner(IQuasi3DSoundListner quasi3DSoundListner)
	{
		// The first registration stays until unregisterQuasi3DSoundListner clears it; a second one
		// is ignored, not swapped in.
		if(_quasi3DSoundListner != null)
			return;
		
		_quasi3DSoundListner = quasi3DSoundListner;
	}
	
	// 2DのSEリスナーの登録を解除します.
	public void unregisterQuasi3DSoundListner()
	{
		_quasi3DSoundListner = null;
	}
	
	// サウンド再生.
	public int play(string soundLabel, float delay = FADE_NONE)
	{
		// A label plays at most once per frame: Update clears _calledSEs every frame, and a repeat
		// in the same frame returns INVALID_ID; the label is recorded even when Play returns an
		// error id.
		if(_calledSEs.ContainsKey(soundLabel) == true)
			return INVALID_ID;
		
		int res = USnd.AudioManager.Play(soundLabel, delay);
		
		//ここでコールされているからね.
		_calledSEs.Add(soundLabel, string.Empty);
		
		return res;
	}
	
	// ランダムなサウンドを再生.
	public int playRandom(string[] soundLabels, float delay = FADE_NONE)
	{
		if(soundLabels == null || soundLabels.Length <= 0)
			return INVALID_ID;
		
		// Random.Range with int arguments excludes the maximum, so the index lies in 0 to Length -
		// 1; the pick still passes through play's per-frame duplicate check.
		int rndIndex = Random.Range(0, soundLabels.Length);
		
		return play(soundLabels[rndIndex], delay);
	}
	
	// サウンドが再生中か.
	public bool isPlaying(int instanceId)
	{
		USnd.AudioDefine.INSTANCE_STATUS state =  USnd.AudioManager.GetInstanceStatus(instanceId);
		// Any status other than PLAY gives false.
		return state == USnd.AudioDefine.INSTANCE_STATUS.PLAY;
	}
	
	// サウンド再生のストップ.
	public void stop(int instanceId, float fadeTime = FADE_NONE)
	{
		USnd.AudioManager.Stop(instanceId, fadeTime);
	}
	
	// サウンド再生のストップ: 全て.
	public void stopAll(float fadeTime = FADE_NONE)
	{
		USnd.AudioManager.StopAll(fadeTime);
	}
	
	// 2Dのサウンドソースの座標を設定します.
	public void setQuasi3DSoundSourcePos(int instanceId, Vector3 pos)
	{
		if(_quasi3DSoundListner == null)
			return;
		
		float	volume		= 1.0f;
		
		float distMin		= 0.0f;
		// Full volume inside the min range; outside it the volume starts at 0 and only rises when
		// the point is also inside the max range.
		if(_quasi3DSoundListner.isInMinRolloffRange(pos, out distMin) == false)
		{
			volume	= 0.0f;
			
			float distMax	= 0.0f;
			if(_quasi3DSoundListner.isInMaxRolloffRange(pos, out distMax) == true)
			{
				// Volume is distMax / (distMax + distMin); for example distMin 3 and distMax 1
				// give 1 / 4 = 0.25, applied at once with a fade time of 0.
				float dist			= distMax + distMin;
				volume	= distMax / dist;
			}
		}
		
		USnd.AudioManager.SetVolume(instanceId, volume, 0.0f);
	}
	
	// マスター音量の設定.
	public void setMasterVolume(string masterName, float volume, float moveTime = SoundManager.FADE_NONE)
	{
		USnd.AudioManager.SetMasterVolume(masterName, volume, moveTime);
	}

	// マスター音量を取得する.
	public float getMasterVolume(string masterName)
	{
		return USnd.AudioManager.GetMasterVolume(masterName);
	}
	
	// Mixerのsnapshot設定.
	public void setMixerSnapshot(string snapName, float time)
	{
		USnd.AudioManager.SetSnapshot(snapName, time);
	}

	// ダッキングを設定します.
	public void setDucking(string category, float targetVolume, float fadeTime = DUCKING_FADE_DEFAULT)
	{
		// Recording the category makes every BGM routine skip its own BGM ducking reset while any
		// category, BGM included, is listed.
		_duckingCategories[category]	= true;
		USnd.AudioManager.SetDucking(category, targetVolume, fadeTime);
	}
	
	// ダッキングをリセットします.
	public void resetDucking(string category, float fadeTime = DUCKING_FADE_DEFAULT)
	{
		// Entries are removed only here, so a category counts as ducked until resetDucking is
		// called for it.
		if(_duckingCategories.ContainsKey(category) == true)
			_duckingCategories.Remove(category);
		
		USnd.AudioManager.ResetDucking(category, fadeTime);
	}
	
	// BGMとして再生します.
	public void playAsBGM(string bgmLabel, float fadeTime = BGM_FADE_DEFAULT)
	{
		// Like every BGM call, this only enqueues an iterator; the music changes on a later frame,
		// and the request is dropped when its ring slot is still taken.
		requestBGMWork(playAsBGMRoutine(bgmLabel, fadeTime));
	}
	
	// BGMを切り替えます.
	public void changeBGM(string bgmLabel, float fadeTime = BGM_FADE_DEFAULT)
	{
		requestBGMWork(changeBGMRoutine(bgmLabel, fadeTime));
	}
	
	// BGMを再開します.
	public void restartBGM(float delay = FADE_NONE)
	{
		requestBGMWork(restartBGMRoutine(delay));
	}
	
	// BGMを停止します.
	public void stopBGM(float fadeTime = BGM_FADE_DEFAULT)
	{
		requestBGMWork(stopBGMRoutine(fadeTime));
	}
	
	// BGMの再生時間を取得します.
	public float getPlayTimeBGM()
	{
		// Returns -1 while the BGM stack is empty.
		if(_bgmCurIndex == BGM_STACK_INVALID_IDX || _bgmCurIndex < 0)
			return -1.0f;
		
		return USnd.AudioManager.GetPlayTime(_bgmStack[_bgmCurIndex].id);
	}
	
	// BGMを一時停止します.
	public void onPauseBGM(float fadeTime = BGM_FADE_DEFAULT)
	{
		requestBGMWork(onPauseBGMRoutine(fadeTime));
	}
	
	// BGMの一時停止を解除します.
	public void offPauseBGM(float fadeTime = BGM_FADE_DEFAULT)
	{
		requestBGMWork(offPauseBGMRoutine(fadeTime));
	}
	
	// BGMをポップします.
	public void popBGM(bool playPrev, float fadeTime = BGM_FADE_DEFAULT)
	{
		requestBGMWork(popBGMRoutine(playPrev, fadeTime));
	}
	#endregion
	
	#region callback
	protected override void OnDestroy()
	{
		// Both workers were started on this component in Awake and are stopped here before the
		// base class runs.
		_bgmWorker.stop(this);
		_loader.stop(this);
		
		base.OnDestroy();
	}
	
	private void Awake()
	{
		// Workers start here, so loads and BGM requests only progress after Awake; all eight
		// request slots start free.
		_loader.start(this);
		
		_bgmWorker.start(this);
		for(int i = 0; i < _bgmRequests.Length; ++i)
			_bgmRequests[i] = null;
	}
	
	private void Update()
	{
		// 一定時間たったら、そのラベルのSEコールを解除します.
		_calledSEs.Clear();
		
		// BGM管理のロジック計算です.
		if(_bgmWorker.isEmpty == false)
			return;
		
		// Three cases: a queued iterator is handed to _bgmWorker and its slot freed; an empty slot
		// behind the write index is skipped; otherwise the queue is empty and the index stays.
		// Example: after two requests the write index is 2; idle frames start slot 0, then slot 1,
		// then stop at 2.
		System.Collections.IEnumerator calcItr = _bgmRequests[_bgmNextCalcIndex];
		if(calcItr != null)
		{
			_bgmWorker.setWork(calcItr);
			_bgmRequests[_bgmNextCalcIndex]	= null;
		}
		else if(_bgmNextCalcIndex < _bgmNextReqIndex)
		{}
		else
		{
			return;
		}
		
		++_bgmNextCalcIndex;
		if(_bgmNextCalcIndex >= _bgmRequests.Length)
			_bgmNextCalcIndex	= 0;
	}
	#endregion
	
	#region private
	private void requestBGMWork(System.Collections.IEnumerator itr)
	{
		// An occupied write slot means the ring has wrapped onto a request Update has not started,
		// and the new request is discarded instead of overwriting it.
		if(_bgmRequests[_bgmNextReqIndex] != null)
			return;
		
		_bgmRequests[_bgmNextReqIndex]	= itr;
		
		++_bgmNextReqIndex;
		if(_bgmNextReqIndex >= _bgmRequests.Length)
			_bgmNextReqIndex	= 0;
	}
	
	// 各設定ファイル群を読み込みます.
	private System.Collections.IEnumerator loadSettingsRoutine(string settingName)
	{
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		_settingsHdl = resMgr.load(settingName);
		if(_settingsHdl == null)
			yield break;
		
		// Polls once per frame until ResourceManager reports the settings pack loaded.
		while(resMgr.isLoaded(_settingsHdl) == false)
			yield return null;
		
		TextAsset masterSettings	= resMgr.getAsset<TextAsset>(_settingsHdl, "MasterSettings");
		TextAsset categorySettings	= resMgr.getAsset<TextAsset>(_settingsHdl, "CategorySettings");
		// Missing tables or an already initialized library end the routine without setting
		// _isLoadedSettings; any later early exit leaves USnd initialized with the flag still
		// false, and unloadSettings still terminates it.
		if(masterSettings == null || categorySettings == null || USnd.AudioManager.IsInitialized() == true)
			yield break;
		
		USnd.AudioManager.Initialize();
		
		AudioMixer mainMixer	= resMgr.getAsset<AudioMixer>(_settingsHdl, "MainMixer");
		if(mainMixer == null)
			yield break;
		USnd.AudioManager.SetAudioMixer(mainMixer);
		
		// The master table, then the category table, then each LABEL_SETTINGS_TBL entry with its
		// lId are loaded, and any failure stops the routine.
		if(USnd.AudioManager.LoadBinaryTable(masterSettings.bytes) == false)
			yield break;
		
		if(USnd.AudioManager.LoadBinaryTable(categorySettings.bytes) == false)
			yield break;

		for(int i = 0; i < LABEL_SETTINGS_TBL.Length; ++i)
		{
			LabelSettingsInfo info	= LABEL_SETTINGS_TBL[i];
			TextAsset labelSettings	= resMgr.getAsset<TextAsset>(_settingsHdl, info.fName);
			if(USnd.AudioManager.LoadBinaryTable(labelSettings.bytes, info.lId) == false)
				yield break;
		}
		
		// snapshotの設定
		this.setMixerSnapshot("default_rev_set", 0.0f);
		
		// Set only after every table loaded and the snapshot was applied, so loadPacks is refused
		// until here.
		_isLoadedSettings = true;
		
		// 設定が読み込まれ後の初期化処理です.
		this.onLoadedSettings();
	}
	
	// 設定が読み込まれ後の初期化処理です.
	private void onLoadedSettings()
	{
		// Every master name the library reports, not only those in MASTER_NAME, starts at
		// DEFAULT_MASTER_VOLUME (0.9) with no fade.
		string[] masterNames	= USnd.AudioManager.GetMasterNameList();
		for(int i = 0; i < masterNames.Length; ++i)
			USnd.AudioManager.SetMasterVolume(masterNames[i], SoundManager.DEFAULT_MASTER_VOLUME, SoundManager.FADE_NONE);
	}

	// パック群を読み込みます.
	private System.Collections.IEnumerator loadPacksRoutine(string[] packManagedPaths)
	{
		ResourceManager resMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		
		// All loads are requested before the first wait, so the later loop waits on packs that
		// were already started together.
		IHandle[] hdls = new IHandle[packManagedPaths.Length];
		for(int i = 0; i < packManagedPaths.Length; ++i)
		{
			string packManagedPath = packManagedPaths[i];
			
			hdls[i]	= resMgr.load(packManagedPath);
		}
		
		for(int i = 0; i < packManagedPaths.Length; ++i)
		{
			IHandle packHdl	= hdls[i];
			while(resMgr.isLoaded(packHdl) == false)
				yield return null;
			
			
			// 登録.
			string[] assetNames = resMgr.getAllAssetNames(packHdl);
			// Every asset in the pack is fetched as an AudioClip and added to the library.
			foreach(string name in assetNames)
			{
				AudioClip clip	= resMgr.getAsset<AudioClip>(packHdl, name);
				
				USnd.AudioManager.AddAudioClip(clip);
			}
		}
		
		// 更新.
		USnd.AudioManager.SetAudioClipToLabelAll();
		
		// ハンドルを保存.
		for(int i = 0; i < packManagedPaths.Length; ++i)
		{
			string packManagedPath = packManagedPaths[i];
			IHandle packHdl = hdls[i];
			// Handles are stored only after all packs are registered and labels bound, so
			// isLoadedPack and unloadPacks see the batch only once it is complete.
			_packHdls[packManagedPath] = packHdl;
		}
	}
	
	// BGM流し.
	private System.Collections.IEnumerator playAsBGMRoutine(string bgmLabel, float fadeTime)
	{
		// Push depth limit: with BGM_STACK_MAX 8 the request is dropped when _bgmCurIndex is 6 or
		// more, so pushes fill indices 0 to 6; from empty (-1) the check is 1 against 8 and
		// passes.
		if(_bgmStack.Length <= _bgmCurIndex + 2)
			yield break;
		
		BGMInfo	info;
		// 最初の再生です.
		if(_bgmCurIndex == BGM_STACK_INVALID_IDX || _bgmCurIndex < 0)
		{
			info.id		= USnd.AudioManager.Play(bgmLabel, SoundManager.FADE_NONE);
			info.label	= bgmLabel;
			
			_bgmCurIndex	= 0;
		}
		else
		{
			info	= _bgmStack[_bgmCurIndex];
			// Same label as the top entry: nothing is pushed; the track is started again only when
			// it is no longer playing.
			if(string.Equals(info.label, bgmLabel) == true)
			{
				if(this.isPlaying(info.id) == false)	// 再生中じゃない.
				{
					_bgmStack[_bgmCurIndex].id	= USnd.AudioManager.Play(bgmLabel, SoundManager.FADE_NONE);
					if(_duckingCategories.Count <= 0)
						resetDucking(SoundManager.CATEGORY.BGM);
				}
				
				yield break;
			}
			
			// Different label: the top fades out, the routine waits fadeTime using TimeAdapter's
			// deltaTime, then the new track starts and is pushed above the old entry, which keeps
			// its label for popBGM. Example: [A] at index 0 and playAsBGM(B) give [A, B] at index
			// 1.
			USnd.AudioManager.Stop(info.id, fadeTime);
			_tmpTimer	= fadeTime;
			
			while(_tmpTimer > 0.0f)
			{
				yield return null;
				_tmpTimer	-= TimeAdapter.getInstance().deltaTime;
			}
			
			info.id		= USnd.AudioManager.Play(bgmLabel, SoundManager.FADE_NONE);
			info.label	= bgmLabel;
			
			// BGM ducking is reset only when _duckingCategories is empty, so an active setDucking
			// keeps the new track ducked.
			if(_duckingCategories.Count <= 0)
				resetDucking(SoundManager.CATEGORY.BGM);
			
			++_bgmCurIndex;
		}
		
		_bgmStack[_bgmCurIndex]	= info;
	}
	
	/// <summary>
	/// Same flow as playAsBGMRoutine, but the top entry is replaced instead of pushed, so the index
	/// never grows past 0 from this routine and no depth check is needed.
	/// </summary>
	private System.Collections.IEnumerator changeBGMRoutine(string bgmLabel, float fadeTime)
	{
		BGMInfo	info;
		// 最初の再生です.
		if(_bgmCurIndex == BGM_STACK_INVALID_IDX || _bgmCurIndex < 0)
		{
			info.id		= USnd.AudioManager.Play(bgmLabel, SoundManager.FADE_NONE);
			info.label	= bgmLabel;
			
			_bgmCurIndex	= 0;
		}
		else
		{
			info	= _bgmStack[_bgmCurIndex];
			if(string.Equals(info.label, bgmLabel) == true)
			{
				if(this.isPlaying(info.id) == false)	// 再生中じゃない.
				{
					_bgmStack[_bgmCurIndex].id	= USnd.AudioManager.Play(bgmLabel, SoundManager.FADE_NONE);
					if(_duckingCategories.Count <= 0)
						resetDucking(SoundManager.CATEGORY.BGM);
				}
				
				yield break;
			}
			
			USnd.AudioManager.Stop(info.id, fadeTime);
			_tmpTimer	= fadeTime;
			
			while(_tmpTimer > 0.0f)
			{
				yield return null;
				_tmpTimer	-= TimeAdapter.getInstance().deltaTime;
			}
			
			info.id		= USnd.AudioManager.Play(bgmLabel, SoundManager.FADE_NONE);
			info.label	= bgmLabel;
			
			if(_duckingCategories.Count <= 0)
				resetDucking(SoundManager.CATEGORY.BGM);
			
			// If the new label matches the entry below, the top is dropped and that entry gets the
			// new id. Example: [A, B] at index 1 and changeBGM(A) fade B, play A and leave index 0
			// holding A's new id.
			if(_bgmCurIndex > 0)
			{
				BGMInfo	currInfo	= _bgmStack[_bgmCurIndex - 1];
				if(string.Equals(currInfo.label, bgmLabel) == true)
				{
					--_bgmCurIndex;
				}
			}
		}
	
		_bgmStack[_bgmCurIndex]	= info;
	}
	
	private System.Collections.IEnumerator restartBGMRoutine(float delay)
	{
		// Does nothing when the stack is empty or the top still plays; otherwise replays the top
		// label after delay, and the same delay is used as the ducking reset fade.
		if(_bgmCurIndex == BGM_STACK_INVALID_IDX || _bgmCurIndex < 0 || _bgmStack.Length <= _bgmCurIndex)
			yield break;
		
		BGMInfo info		= _bgmStack[_bgmCurIndex];
		if(this.isPlaying(info.id) == true)
			yield break;
		
		_bgmStack[_bgmCurIndex].id				= USnd.AudioManager.Play(info.label, delay);
		if(_duckingCategories.Count <= 0)
			resetDucking(SoundManager.CATEGORY.BGM, delay);
	}
	
	private System.Collections.IEnumerator stopBGMRoutine(float fadeTime)
	{
		// The stack is left as it is, so restartBGM can play the same label again; the fade wait
		// keeps the next queued request from starting until fadeTime has passed.
		if(_bgmCurIndex == BGM_STACK_INVALID_IDX || _bgmCurIndex < 0 || _bgmStack.Length <= _bgmCurIndex)
			yield break;
		
		BGMInfo info		= _bgmStack[_bgmCurIndex];
		
		USnd.AudioManager.Stop(info.id, fadeTime);
		
		_tmpTimer	= fadeTime;
		
		while(_tmpTimer > 0.0f)
		{
			yield return null;
			_tmpTimer	-= TimeAdapter.getInstance().deltaTime;
		}
	}
	
	/// <summary>
	/// Pause acts on the top entry's current instance id and ends at once, without waiting for
	/// fadeTime.
	/// </summary>
	private System.Collections.IEnumerator onPauseBGMRoutine(float fadeTime)
	{
		if(_bgmCurIndex == BGM_STACK_INVALID_IDX || _bgmCurIndex < 0 || _bgmStack.Length <= _bgmCurIndex)
			yield break;
		
		BGMInfo info		= _bgmStack[_bgmCurIndex];
		
		USnd.AudioManager.OnPause(info.id, fadeTime);
	}
	
	/// <summary>
	/// Resume also targets the top entry's current id and returns without waiting for the fade.
	/// </summary>
	private System.Collections.IEnumerator offPauseBGMRoutine(float fadeTime)
	{
		if(_bgmCurIndex == BGM_STACK_INVALID_IDX || _bgmCurIndex < 0 || _bgmStack.Length <= _bgmCurIndex)
			yield break;
		
		BGMInfo info		= _bgmStack[_bgmCurIndex];
		
		USnd.AudioManager.OffPause(info.id, fadeTime);
	}
	
	// BGMポップ.
	private System.Collections.IEnumerator popBGMRoutine(bool playPrev, float fadeTime)
	{
		if(_bgmCurIndex == BGM_STACK_INVALID_IDX || _bgmCurIndex < 0 || _bgmStack.Length <= _bgmCurIndex)
			yield break;
		
		BGMInfo	info	= _bgmStack[_bgmCurIndex];
		// Popping the last entry empties the stack and stops the track without waiting for the
		// fade.
		if(_bgmCurIndex <= 0)
		{
			_bgmCurIndex	= BGM_STACK_INVALID_IDX;
			
			USnd.AudioManager.Stop(info.id, fadeTime);
			
			yield break;
		}
		
		--_bgmCurIndex;
		string nextLabel		= _bgmStack[_bgmCurIndex].label;
		// When the entry below has the same label, the playing track continues with no stop or
		// replay.
		if(string.Equals(info.label, nextLabel) == true)
			yield break;
		
		USnd.AudioManager.Stop(info.id, fadeTime);
		
		_tmpTimer	= fadeTime;
		while(_tmpTimer > 0.0f)
		{
			yield return null;
			_tmpTimer	-= TimeAdapter.getInstance().deltaTime;
		}
		
		// The previous track gets a new instance only when playPrev is true; otherwise nothing
		// plays and the entry keeps its old id.
		if(playPrev == true)
		{
			_bgmStack[_bgmCurIndex].id			= USnd.AudioManager.Play(nextLabel, SoundManager.FADE_NONE);
		}
	}
	#endregion

	#region override
	// リセットをします.
	protected override void resetInternal()
	{
		// Keys are copied to an array first because unloadPacks removes entries from _packHdls,
		// and changing a Hashtable while enumerating its keys throws.
		string[] packManagedPaths = new string[_packHdls.Count];
		_packHdls.Keys.CopyTo(packManagedPaths, 0);
		this.unloadPacks(packManagedPaths);
		// Settings are unloaded after packs, because unloadPacks does nothing once
		// _isLoadedSettings is false.
		this.unloadSettings();
	}
	#endregion
}
