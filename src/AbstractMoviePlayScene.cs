/*
 * Plays one movie file from StreamingAssets through a VideoPlayer, with an optional voice track
 * played as BGM and timed subtitles, then leaves through the subclass's moveScene. Awake registers
 * a state machine that mainUpdate runs every frame, and each setup state calls fsm.next when its
 * work is done. The focus callbacks only raise request flags, which PLAY and PAUSE poll to enter
 * the system-pause states, and every resume to playback passes through POST_PAUSE. Reaching the
 * end of the clip also calls moveScene. mainDestroy releases the subtitle pack and sound pack and
 * renames the movie file back to its path without extension, reversing the rename done in
 * entryInit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using System;
using System.IO;


/// <summary>
/// 動画再生クラス
/// </summary>
public abstract class AbstractMoviePlayScene : SceneBase
{
#region private
	private const string SUBTITLE_PACK = "locale_pack";
	private const string MOVIE_FOLDER = "/bin/";
	private const int STAFFROLL_INDEX = 1;
	private const int INVALID_SUBTITLE_INDEX = -1;
	private const int ALLOCATED_WIDTH = 2048;
	private const int ALLOCATED_HEIGHT = 2048;
	/// <summary>
	/// Zero fade, used both for stopping the current BGM and for starting the voice track.
	/// </summary>
	private const float BGM_FADE_TIME = 0.0f;
	private const float SUBTITLE_DISP_OFFSET = 1.0f;
	/// <summary>
	/// Start value of _voiceOffsetTimer; at zero the video starts on the first execStart call.
	/// </summary>
	private const float VOICE_OFFSET = 0.0f;
	/// <summary>
	/// Seconds execOpen waits after the open transition before it enables input and moves on.
	/// </summary>
	private const float MOVIE_WAIT_TIME = 1.0f;
	/// <summary>
	/// Seconds POST_PAUSE may wait before returning to PLAY, on the resumes where _switchWait
	/// forces a wait.
	/// </summary>
	private const float POST_RESUME_OFFSET = 0.02f;
	/// <summary>
	/// Divisor for _switchWait: only every third resume waits for _pauseEndTime.
	/// </summary>
	private const int WAIT_TIMING = 3;
	
	/// <summary>
	/// Sound pack name built in entryLoad; mainDestroy sets it to null after unloading so the pack
	/// is unloaded once.
	/// </summary>
	private string _loadSound = string.Empty;
	private string _suffix = string.Empty;
	private IHandle _locResHdl = null;
	/// <summary>
	/// Index of the last subtitle shown; starting at -1 makes the first candidate index 0.
	/// </summary>
	private int _currentSubtitleIdx = INVALID_SUBTITLE_INDEX;
	protected MovieDataTable.MovieData _movieData = null;
	private SubtitleData _subTitleData = null;
	private float _waitTime = 0.0f;
	protected int _movieIndex = 0;
	protected string _nextSceneName = string.Empty; //!< 次に移行するシーン名

	/// <summary>
	/// True while a subtitle is on screen, so the end-time clear runs only once per subtitle.
	/// </summary>
	private bool _isDispSubtitle = false;
	
	/// <summary>
	/// Set by the focus callbacks and cleared by the system-pause states; the state machine acts on
	/// them on its next frame.
	/// </summary>
	private bool _requestPause = false;
	private bool _requestResume = false;
#endregion private

#region serialize
	[SerializeField]
	private MoviePlayUI _ui = null;
#endregion serialize

	protected FsmSystem _fsm = new FsmSystem(); //!< ステートマネージャ

	/// <summary>
	/// Rendererの制御クラス
	/// </summary>
	[SerializeField]
	private Renderer _textureRenderer = null;

	/// <summary>
	/// Added to the renderer's object at runtime in entryInit rather than assigned in the
	/// inspector.
	/// </summary>
	private VideoPlayer _video = null;
	private string _moviePath = string.Empty;

	/// <summary>
	/// Subtracted from the video time before subtitle lookup; it stays 0 here.
	/// </summary>
	private float _subtitleDispOffset    = 0.0f;
	/// <summary>
	/// Counts down in execStart; the video starts once it reaches zero or below.
	/// </summary>
	private float _voiceOffsetTimer      = 0.0f;
	private int   _allocatedWidth;
	private int   _allocatedHeight;
	private float _pauseEndTime          = 0.0f;

	/// <summary>
	/// Counts every entry into POST_PAUSE and is never reset, so the wait pattern runs across all
	/// resumes in the scene.
	/// </summary>
	private int _switchWait = 0;

	[SerializeField]
	private UnityEngine.PostProcessing.PostProcessingBehaviour _postPrecessing = null;

	[SerializeField]
	private VideoClip[] _videoClip = null;

	/// <summary>
	/// 画面遷移
	/// </summary>
	public abstract void moveScene();

	/// <summary>
	/// Parma取得
	/// </summary>
	protected abstract MoveSceneParam.MovieParam getMovieParam();

	/// <summary>
	/// ステート名の構造体
	/// </summary>
	protected struct STATE
	{
		public const string INIT = "init";					//!< 初期化
		public const string LOAD = "load";					//!< ロード
		public const string OPEN = "open";					//!< シーン起動
		
		public const string START = "start";				//!< 開始時演出開始
		public const string PLAY  = "play";					//!< メイン
		public const string PAUSE = "pause";				//!< ポーズ中
		public const string POST_PAUSE = "postPause";		//!< ポーズから抜けた後

		public const string MOVE_SCENE = "moveScene";		//!< シーン遷移

		public const string SYS_PAUSE_IN_PLAY = "sysPauseInPlay";	//!< Homeボタンが押された時
		public const string SYS_PAUSE_IN_PAUSE = "sysPauseInPause";	//!< Homeボタンが押された時(ポーズ中に)
	}

	/// <summary>
	/// Resumeボタンが押されたとき
	/// </summary>
	public void resumeMovie()
	{
		// Only a PAUSE can be resumed; calls in PLAY or a system pause do nothing.
		if (!_fsm.isState(STATE.PAUSE)) return;
		if (_ui != null)
		{
			_ui.closePauseDialog();
		}
		_fsm.setState(STATE.POST_PAUSE);
	}

	/// <summary>
	/// フォーカス復帰
	/// </summary>
	private void onFocusIn()
	{
		// Only flags the request, so the resume takes effect inside the state machine's frame.
		_requestResume = true;
	}

	/// <summary>
	/// フォーカスを失う
	/// </summary>
	private void onFocusOut()
	{
		_requestPause = true;
	}

#region MonoBehaviour
	/// <summary>
	/// 初期化処理　
	/// </summary>
	private void Awake()
	{
		// Each state has an entry handler and a per-frame handler; PLAY has no entry, and
		// MOVE_SCENE has no per-frame handler, so the machine idles once a scene change starts.
		_fsm.init(
            new FsmState(STATE.INIT,  entryInit,  null),
            new FsmState(STATE.LOAD,        entryLoad,          execLoad),
			new FsmState(STATE.OPEN,        entryOpen,          execOpen),
			new FsmState(STATE.START,       entryStart,         execStart),
			new FsmState(STATE.PLAY,        null,               execPlay),
			new FsmState(STATE.PAUSE,       entryPause,         execPause),
			new FsmState(STATE.POST_PAUSE,  entryPostPause,     execPostPause),
			new FsmState(STATE.MOVE_SCENE,  entryMoveScene,     null),
            new FsmState(STATE.SYS_PAUSE_IN_PLAY,	entrySysPauseInPlay,	execSysPauseInPlay),
            new FsmState(STATE.SYS_PAUSE_IN_PAUSE,	entrySysPauseInPause,	execSysPauseInPause)
		);

		MessageReciever.setOnFocusInCB(onFocusIn);
		// Going to background and losing focus are handled the same way.
		MessageReciever.setOnFocusBGCB(onFocusOut);
		MessageReciever.setOnFocusOutCB(onFocusOut);
	}

	/// <summary>
	/// 開始時処理
	/// </summary>
	protected override void mainStart()
	{
		base.mainStart();

		// BACK_GROUND mode stays on during playback; the system-pause states switch it to NOMAL
		// while away and back on resume.
		MessageReciever.setMode(MessageReciever.MODE.BACK_GROUND);

		var pp = _postPrecessing;
		if (pp != null)
		{
			pp.profile.colorGrading.enabled = false;
			pp.enabled = false;
		}
	}

	/// <summary>
	/// メイン処理
	/// </summary>
	protected override void mainUpdate()
	{
		base.mainUpdate();
		_fsm.execute();
	}

	/// <summary>
	/// 終了時処理
	/// </summary>
	protected override void mainDestroy()
	{
		base.mainDestroy();

		ResourceManager rscMgr = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		SoundManager soundMgr = SingletonBaseWithGameObject<SoundManager>.getInstance();

		// リソースを解放
		if( rscMgr != null && _locResHdl != null )
		{
			rscMgr.unload( _locResHdl );
			_locResHdl = null;
		}

		// サウンド開放
		if( soundMgr != null && _loadSound != null )
		{
			soundMgr.popBGM(false, 0.5f);
			if (_nextSceneName == "MainMenu")
			{
				soundMgr.popBGM(false, 0.5f);
			}

			soundMgr.unloadPacks(new string[]{_loadSound});
			_loadSound = null;
		}

		if (_video != null) _video.Stop();

		try
		{
			// The extensionless name is the resting name of the file, e.g. "/bin/a.mp4" →
			// "/bin/a"; if it already exists the copy with the extension is deleted, otherwise the
			// file is renamed back.
			string destPath = Path.Combine(Path.GetDirectoryName(_moviePath), Path.GetFileNameWithoutExtension(_moviePath));
			if (File.Exists(destPath))
			{
				File.Delete(_moviePath);
			}
			else
			{
				File.Move(_moviePath, destPath);
			}
		}
		catch (Exception){ }

		// Clearing the callbacks leaves the receiver with no delegates into this destroyed scene.
		MessageReciever.setOnFocusInCB(null);
		MessageReciever.setOnFocusBGCB(null);
		MessageReciever.setOnFocusOutCB(null);

		MessageReciever.setMode(MessageReciever.MODE.NOMAL);
	}
#endregion MonoBehaviour

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="fsm"></param>
	private void entryInit(FsmSystem fsm)
	{
		_previousScene = string.Empty;

		var sm = SingletonBase<StoryManager>.getInstance();
		var smrg = SingletonBaseWithGameObject<SoundManager>.getInstance();
		var lm = SingletonBase<LocaleManager>.getInstance();
		MoveSceneParam.MovieParam param = this.getMovieParam();

		_suffix = lm.getVoiceLabelSuffix();
		_movieData = sm.getMovieData(param.movieKey);
		_movieIndex = param.movieIndex;

		// With no movie data the scene leaves at once; returning skips fsm.next, so loading never
		// starts.
		if (_movieData == null)
		{
			this.moveScene();
			return;
		}

		smrg.stopBGM(BGM_FADE_TIME);

		// With an invalid index _moviePath stays empty, and the player gets an empty url.
		if( _movieData != null && _movieData.movieFiles.isValidIndex(_movieIndex) ) {
			var fileName = _movieData.movieFiles[_movieIndex];
			_moviePath = Application.streamingAssetsPath + MOVIE_FOLDER + fileName;
		}

		var obj = _textureRenderer.gameObject;
		// The new VideoPlayer is fetched back below with a search over the whole scene.
		obj.AddComponent<VideoPlayer>();

		_video = (VideoPlayer)UnityEngine.Object.FindObjectOfType(typeof(VideoPlayer));
		_video.playOnAwake = false;
		_video.url = _moviePath;
		// The end of the clip routes through endReached to moveScene.
		_video.loopPointReached += endReached;

		try
		{
			// The file rests without an extension; when the extension version is missing it is
			// renamed into place, and mainDestroy renames it back. Errors are ignored and playback
			// is tried anyway.
			if (!File.Exists(_moviePath))
			{
				string srcPath = Path.Combine(Path.GetDirectoryName(_moviePath), Path.GetFileNameWithoutExtension(_moviePath));
				File.Move(srcPath, _moviePath);
			}
		}
		catch (Exception){ }

		if (_textureRenderer != null)
		{
			try
			{
				// The material is copied so that changes apply to this renderer only; if loading
				// fails the renderer keeps its current material.
				Material mat = UnityEngine.Object.Instantiate<Material>(Resources.Load("Shaders/Movie/NomalMovieTexture") as Material);
				_textureRenderer.material = mat;
			}
			catch
			{
			}
		}

		EventSystem eventSystem = EventSystem.current;
		// Input stays off until execOpen's wait has finished.
		UIUtility.setInputActive(eventSystem, false);

		fsm.next();
	}

	/// <summary>
	/// 各ラベルの事前ロード処理
	/// </summary>
	/// <param name="fsm"></param>
	private void entryLoad(FsmSystem fsm)
	{
		var rm = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		// The handle is polled in execLoad and unloaded in mainDestroy.
		_locResHdl = rm.load(SUBTITLE_PACK);

		EventSystem eventSystem = EventSystem.current;
		UIUtility.setInputActive(eventSystem, false);

        if (_movieData != null && _movieData.soundPacks.isValidIndex(_movieIndex))
        {
            // The voice suffix is lowercased for the pack name but used as is for the sound file
            // name in entryStart.
            _loadSound = _movieData.soundPacks[_movieIndex] + _suffix.ToLower();
        }

        SingletonBaseWithGameObject<SoundManager>.getInstance().loadPacks(new string[] { _loadSound });
    }

	/// <summary>
	/// 各ラベルの事前ロード実行
	/// </summary>
	/// <param name="fsm"></param>
	private FsmSystem.ACTION execLoad(FsmSystem fsm)
	{
		var rm  = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		var sm = SingletonBaseWithGameObject<SoundManager>.getInstance();
		// Stays in LOAD, frame after frame, until both the subtitle pack and the sound pack report
		// loaded.
		if( rm.isLoaded( _locResHdl ) == false ) return FsmSystem.ACTION.END;
		if (sm.isLoadedPack(new string[] { _loadSound }) == false) return FsmSystem.ACTION.END;

		// 各ラベルの字幕用データを取得する
		if (_movieData != null && _movieData.subtitleDatas.isValidIndex(_movieIndex))
		{
			_subTitleData = rm.getAsset<SubtitleData>(_locResHdl, _movieData.subtitleDatas[_movieIndex]);
		}

		fsm.next();

		return FsmSystem.ACTION.CONTINUE;
	}

	/// <summary>
	/// シーン起動
	/// </summary>
	/// <param name="fsm"></param>
	private void entryOpen(FsmSystem fsm)
	{
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().open(SceneTransition.TransitionType.SAME_CLOSE, 0.5f, false);
		_waitTime = MOVIE_WAIT_TIME;
	}


	/// <summary>
	/// シーン起動実行
	/// </summary>
	/// <param name="fsm"></param>
	private FsmSystem.ACTION execOpen(FsmSystem fsm)
	{
		// 開始待ち時間後入力許可
		GameSceneManager gsm = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Both conditions are needed: the scene manager's isWait and the 1 second timer, which
		// drops by the frame time on each call (about 60 calls at 60 fps).
		if( gsm.isWait && _waitTime <= 0f )
		{
			EventSystem eventSystem = EventSystem.current;
			UIUtility.setInputActive(eventSystem, true);
			fsm.next();
			return FsmSystem.ACTION.CONTINUE;
		}
		_waitTime -= Time.deltaTime;
		return FsmSystem.ACTION.END;
	}

	private void entryStart(FsmSystem fsm)
	{
		if (_ui != null)
		{
			_ui.closePauseDialog();
		}

		// An invited scene leaves before any sound or video starts.
		if (isInvited)
		{
			moveScene();
			return;
		}

		if (_video == null)
		{
			moveScene();
			return;
		}

		SoundManager sm = SingletonBaseWithGameObject<SoundManager>.getInstance();

		// With no sound file the timer keeps its initial 0, so the video still starts on the first
		// execStart call.
		if (_movieData != null && _movieData.soundFiles.isValidIndex(_movieIndex))
		{
			sm.playAsBGM(_movieData.soundFiles[_movieIndex] + _suffix, BGM_FADE_TIME);
			_voiceOffsetTimer = VOICE_OFFSET;
		}
	}

/// <summary>
/// 動画再生
/// </summary>
/// <param name="fsm"></param>
/// <returns></returns>
	private FsmSystem.ACTION execStart(FsmSystem fsm)
	{
		if (_video == null)
		{
			moveScene();
			return FsmSystem.ACTION.END;
		}

		// 外部音声の再生完了を待つ
		_voiceOffsetTimer -= Time.deltaTime;
		if (_voiceOffsetTimer > 0.0f) return FsmSystem.ACTION.END;

		_video.Play();
		fsm.setState(STATE.PLAY);

		return FsmSystem.ACTION.END;
	}

	private FsmSystem.ACTION execPlay(FsmSystem fsm)
	{
		if (isInvited)
		{
			moveScene();
			return FsmSystem.ACTION.END;
		}

		if (_video == null)
		{
			moveScene();
			return FsmSystem.ACTION.END;
		}
		
		// Homeボタンが押されたら、一時停止して復帰時の処理に移動
		if (_requestPause)
		{
			SoundManager sm = SingletonBaseWithGameObject<SoundManager>.getInstance();

			_fsm.setState(STATE.SYS_PAUSE_IN_PLAY);

			pauseVideo();
			sm.onPauseBGM(0);
			return FsmSystem.ACTION.END;
		}

		// A pause input moves to PAUSE, where entryPause opens the dialog; video and BGM are
		// paused as in the system pause.
		if (UIUtility.isInputPause(0))
        {
			SoundManager sm = SingletonBaseWithGameObject<SoundManager>.getInstance();
			fsm.setState (STATE.PAUSE);
			pauseVideo ();

			sm.onPauseBGM(0);
			return FsmSystem.ACTION.END;
		}

		setVideoCrop();
		
		// 字幕表示処理
		float time = getCurrentTime();
		// Subtitles follow the video's own clock rather than frame time.
		setSubtitle( time - _subtitleDispOffset );

		return FsmSystem.ACTION.END;
	}

	/// <summary>
	/// Called from MoviePlayCamera's OnPreRender; it does nothing here.
	/// </summary>
	public void _onPreRender()
	{

	}

	private float getCurrentTime()
	{
		// VideoPlayer.time is in seconds as a double.
		return (float)_video.time;
	}


	private void entryPause(FsmSystem fsm)
	{
		if (_ui != null)
		{
			_ui.openPauseDialog();
		}
	}

	private FsmSystem.ACTION execPause(FsmSystem fsm)
	{
		// Losing focus while paused goes to a system pause that returns to PAUSE, not PLAY.
		if (_requestPause)
		{
			_fsm.setState(STATE.SYS_PAUSE_IN_PAUSE);
			return FsmSystem.ACTION.END;
		}

		// The same pause input that opened the dialog resumes here.
		if (UIUtility.isInputPause(0))
		{
			resumeMovie();
		}

		// Pause is reissued every frame to keep the video held.
		if (_video != null) _video.Pause();

		return FsmSystem.ACTION.END;
	}
    
	private void entrySysPauseInPlay(FsmSystem fsm)
	{
		// Clearing the flag on entry stops the same request from firing again after resume.
		_requestPause = false;
		MessageReciever.setMode(MessageReciever.MODE.NOMAL);
	}

	private FsmSystem.ACTION execSysPauseInPlay(FsmSystem fsm)
	{
		// リジューム時
		if (_requestResume)
		{
			_requestResume = false;
			MessageReciever.setMode(MessageReciever.MODE.BACK_GROUND);
			// POST_PAUSE restarts the video and then the BGM.
			_fsm.setState(STATE.POST_PAUSE);
		}

		return FsmSystem.ACTION.END;
	}

	private void entrySysPauseInPause(FsmSystem fsm)
	{
		_requestPause = false;
		MessageReciever.setMode(MessageReciever.MODE.NOMAL);
	}

	private FsmSystem.ACTION execSysPauseInPause(FsmSystem fsm)
	{
		// リジューム時
		if (_requestResume)
		{
			_requestResume = false;
			MessageReciever.setMode(MessageReciever.MODE.BACK_GROUND);
			// Returns to PAUSE, whose entry opens the dialog again; the video stays paused.
			_fsm.setState(STATE.PAUSE);
		}

		return FsmSystem.ACTION.END;
	}

	private void entryPostPause(FsmSystem fsm)
	{
		if (_video == null)
		{
			moveScene();
			return;
		}

		_pauseEndTime = POST_RESUME_OFFSET;
		_switchWait++;
		_video.Play ();
	}

	private FsmSystem.ACTION execPostPause(FsmSystem fsm)
	{
		if (_video == null)
		{
			moveScene();
			return FsmSystem.ACTION.END;
		}

		SoundManager sm = SingletonBaseWithGameObject<SoundManager>.getInstance();

		// Example: on the 1st or 2nd resume, 1 % 3 and 2 % 3 are not 0, so PLAY resumes at once;
		// on the 3rd, 3 % 3 = 0, so it waits until about 0.02 s of frame time has passed.
		if ( _pauseEndTime < 0 || _switchWait % WAIT_TIMING != 0 )
		{
			sm.offPauseBGM(0);
			fsm.setState (STATE.PLAY);
		}

		_pauseEndTime -= Time.deltaTime;

		return FsmSystem.ACTION.END;
	}

	private void entryMoveScene(FsmSystem fsm)
	{
		// Playback stops when the scene change starts; the state machine then idles in MOVE_SCENE.
		if( _video != null ) _video.Stop();
	}

	private void setVideoCrop()
	{
        if( _textureRenderer != null ) {
        }
    }
	
	/// <summary>
	/// 字幕送り用メソッド
	/// </summary>
	/// <param name="currentTime"></param>
	private void setSubtitle( float currentTime )
	{
		// Without subtitle data or UI no subtitle is shown.
		if( _subTitleData == null || _subTitleData.subtitles == null || _ui == null ) return;

		var subtitles = _subTitleData.subtitles;

		// 前の字幕を解除
		if( subtitles.isValidIndex( _currentSubtitleIdx ) )
		{
			var prev = subtitles[_currentSubtitleIdx];
			// Clears happen before shows, so in one call the last subtitle can end and the next
			// begin, e.g. at 5.2 s with the current entry ending at 5.0 s and the next starting at
			// 5.1 s.
			if (_isDispSubtitle && currentTime >= prev.endTime)
			{
				_ui.setSubtitle(string.Empty);
				_isDispSubtitle = false;
			}
		}
		
		// 次の字幕を表示
		int nextIdx = _currentSubtitleIdx + 1;
		// Only the following entry is checked, so the list is read in order and advances at most
		// one entry per call.
		if( subtitles.isValidIndex( nextIdx ) )
		{
			var next = subtitles[nextIdx];
			if (currentTime >= next.startTime)
			{
				_ui.setSubtitle(next.subtitle);
				_currentSubtitleIdx = nextIdx;
				_isDispSubtitle = true;
			}
		}
	}

	/// <summary>
	/// 動画一時停止処理
	/// </summary>
	private void pauseVideo()
	{
		if( _video != null && _video.isPlaying )
		{
			_video.Pause();
		}
	}

	/// <summary>
	/// The event value is ignored; every event leaves the scene.
	/// </summary>
	private void OnMovieEvent( int movie_event )
	{
		moveScene();
	}

	private void endReached(VideoPlayer vp)
	{
		OnMovieEvent(0);
	}

	/// <summary>
	/// 招待
	/// </summary>
	protected override void onInvitation()
	{
	}
}
