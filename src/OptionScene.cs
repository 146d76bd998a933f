/*
 * Options scene that copies saved system settings into working fields when it starts, lets the UI
 * edit them through properties, and writes them back only if something differs when leaving. An
 * FSM stepped in mainUpdate moves from init (read settings, load common UI resources, swap two
 * icons) to open (fade in) to idle. Leaving compares live volumes, vibration and the fields with
 * the save data, then either moves on at once or saves and waits for the save to finish. A
 * language change saves, fades out, resets and enters moveScene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public partial class OptionScene : SceneBase
{
	/// <summary>
	/// These strings are the state names registered in mainStart.
	/// </summary>
	private struct STATE
	{
		public const string INIT = "init";

		public const string OPEN = "open";

		public const string IDLE = "idle";

		public const string START_RESET = "startReset";

		public const string MOVE_SCENE = "moveScene";
	}

	[SerializeField]
	private OptionUI _ui;

	/// <summary>
	/// Working copies of the settings: filled in entryInit, changed by the UI through the
	/// properties, and compared and written back in movePreviousSceneOfSave.
	/// </summary>
	private bool _isMatchWithAnyone;

	private bool _isFixMultiBattleCamera;

	private int _storyCamera;

	private int _envEasySetting;

	private int _envResolutionSetting;

	private int _envTextureSetting;

	private int _envAntiAliasSetting;

	private int _envShadowSetting;

	private int _envLightSetting;

	private bool _envWarningFPSSetting;

	/// <summary>
	/// Handle for "ui/common", loaded in entryInit and released in mainDestroy.
	/// </summary>
	private IHandle _commomResHdl;

	/// <summary>
	/// GOOD only until entryInit overwrites it with the saved value.
	/// </summary>
	private NetworkManager.RandomMatchSettings.TYPE _networkRandomMatching = NetworkManager.RandomMatchSettings.TYPE.GOOD;

	private FsmSystem _fsm = new FsmSystem();

	public bool isMatchWithAnyone
	{
		get
		{
			return _isMatchWithAnyone;
		}
		set
		{
			_isMatchWithAnyone = value;
		}
	}

	public bool isFixMultiBattleCamera
	{
		get
		{
			return _isFixMultiBattleCamera;
		}
		set
		{
			_isFixMultiBattleCamera = value;
		}
	}

	public NetworkManager.RandomMatchSettings.TYPE networkRandomMatching
	{
		get
		{
			return _networkRandomMatching;
		}
		set
		{
			_networkRandomMatching = value;
		}
	}

	public int storyCamera
	{
		get
		{
			return _storyCamera;
		}
		set
		{
			_storyCamera = value;
		}
	}

	public int envEasySetting
	{
		get
		{
			return _envEasySetting;
		}
		set
		{
			_envEasySetting = value;
		}
	}

	public int envResolutionSetting
	{
		get
		{
			return _envResolutionSetting;
		}
		set
		{
			_envResolutionSetting = value;
		}
	}

	public int envTextureSetting
	{
		get
		{
			return _envTextureSetting;
		}
		set
		{
			_envTextureSetting = value;
		}
	}

	public int envAntiAliasSetting
	{
		get
		{
			return _envAntiAliasSetting;
		}
		set
		{
			_envAntiAliasSetting = value;
		}
	}

	public int envShadowSetting
	{
		get
		{
			return _envShadowSetting;
		}
		set
		{
			_envShadowSetting = value;
		}
	}

	public int envLightSetting
	{
		get
		{
			return _envLightSetting;
		}
		set
		{
			_envLightSetting = value;
		}
	}

	public bool envWarningFPSSetting
	{
		get
		{
			return _envWarningFPSSetting;
		}
		set
		{
			_envWarningFPSSetting = value;
		}
	}

	/// <summary>
	/// Fades to the named scene; does nothing if no GameSceneManager instance exists.
	/// </summary>
	public void moveScene(string sceneName)
	{
		GameSceneManager instance = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		if (!(instance == null))
		{
			instance.moveScene(sceneName, SceneTransition.TransitionType.FADE);
		}
	}

	public void movePreviousSceneOfSave()
	{
		SaveDataManager instance = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		SoundManager instance2 = SingletonBaseWithGameObject<SoundManager>.getInstance();
		InputAdapter instance3 = SingletonBaseWithGameObject<InputAdapter>.getInstance();
		// Volumes and vibration are read live from the sound and input managers, not from fields
		// in this class.
		float masterVolume = instance2.getMasterVolume("BGM");
		float masterVolume2 = instance2.getMasterVolume("SE");
		float masterVolume3 = instance2.getMasterVolume("VOICE");
		SaveDataManager.SystemData systemData = instance.systemData;
		bool isVibratable = instance3.isVibratable;
		// flag is true only when every live value and working field matches the save; comparing
		// with float.Epsilon as tolerance makes the volume checks close to exact equality.
		bool flag = MathUtility.isNearlyEqual(masterVolume, systemData.bgmVolume, float.Epsilon) && MathUtility.isNearlyEqual(masterVolume2, systemData.seVolume, float.Epsilon) && MathUtility.isNearlyEqual(masterVolume3, systemData.voiceVolume, float.Epsilon) && isVibratable == systemData.getVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.VIBRATION) && _isMatchWithAnyone == systemData.getVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.MATCH_WITH_ANYONE) && _isFixMultiBattleCamera == systemData.getVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.FIX_MULTI_BATTLE_CAMERA) && (byte)_networkRandomMatching == systemData.networkRandomMatchingType && _storyCamera == systemData.storyCameraOperationType;
		// Every steam slot, including slot 1 (resolution), is compared; slot 6 is stored as 0/1
		// for the FPS warning.
		flag &= _envEasySetting == systemData.getSteamSettingAt(0) && _envResolutionSetting == systemData.getSteamSettingAt(1) && _envTextureSetting == systemData.getSteamSettingAt(2) && _envAntiAliasSetting == systemData.getSteamSettingAt(3) && _envShadowSetting == systemData.getSteamSettingAt(4) && _envLightSetting == systemData.getSteamSettingAt(5) && _envWarningFPSSetting == (systemData.getSteamSettingAt(6) != 0);
		// Nothing changed, so the scene is left without starting a save.
		if (flag)
		{
			movePreviousScene();
			return;
		}
		instance.systemData.bgmVolume = masterVolume;
		instance.systemData.seVolume = masterVolume2;
		instance.systemData.voiceVolume = masterVolume3;
		instance.systemData.networkRandomMatchingType = (byte)_networkRandomMatching;
		instance.systemData.setVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.VIBRATION, isVibratable);
		instance.systemData.setVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.MATCH_WITH_ANYONE, _isMatchWithAnyone);
		instance.systemData.setVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.FIX_MULTI_BATTLE_CAMERA, _isFixMultiBattleCamera);
		instance.systemData.storyCameraOperationType = _storyCamera;
		systemData.setSteamSettingAt(0, _envEasySetting);
		systemData.setSteamSettingAt(1, _envResolutionSetting);
		systemData.setSteamSettingAt(2, _envTextureSetting);
		systemData.setSteamSettingAt(3, _envAntiAliasSetting);
		systemData.setSteamSettingAt(4, _envShadowSetting);
		systemData.setSteamSettingAt(5, _envLightSetting);
		systemData.setSteamSettingAt(6, _envWarningFPSSetting ? 1 : 0);
		// Applies every stored environment setting before the save is started.
		systemData.applySteamSettings(SaveDataManager.SystemData.APPLY_STEAM_SETTING_FLAG.ALL, false);
		instance.startSystemSave();
		// Leaving is deferred until saveWaitRoutine sees the save manager stop working.
		StartCoroutine(saveWaitRoutine());
	}

	public void changeLanguage(LocaleManager.LANGUAGE language)
	{
		// Ignored outside idle, so calls during init, open or an ongoing reset do not start a
		// second reset.
		if (_fsm.isState("idle"))
		{
			SaveDataManager instance = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
			instance.systemData.language = (byte)language;
			instance.startSystemSave();
			_fsm.setState("startReset");
			// Executes at once instead of waiting for the next mainUpdate.
			_fsm.execute();
		}
	}

	public void changeProfile()
	{
	}

	public void showWebPage(string url)
	{
		AccountManager instance = SingletonBaseWithGameObject<AccountManager>.getInstance();
		// The account's uid is passed along with the URL.
		WebUtility.showWebPage(instance.getUid(), url);
	}

	/// <summary>
	/// Checks isWorking once per frame and moves back only after the save ends.
	/// </summary>
	private IEnumerator saveWaitRoutine()
	{
		SaveDataManager sdMgr = SingletonBaseWithGameObject<SaveDataManager>.getInstance();
		while (sdMgr.isWorking)
		{
			yield return null;
		}
		movePreviousScene();
	}

	protected override void mainStart()
	{
		base.mainStart();
		// Records the scene to return to before the FSM starts.
		_previousScene = SingletonBaseWithGameObject<GameSceneManager>.getInstance().prevSceneName;
		// The first state listed, init, is where the scene starts; next() in execInit and execOpen
		// advances to open and then idle.
		_fsm.init(new FsmState("init", entryInit, execInit), new FsmState("open", entryOpen, execOpen), new FsmState("idle"), new FsmState("startReset", entryStartReset, execStartReset), new FsmState("moveScene"));
		_isAutoFullSave = false;
	}

	protected override void mainUpdate()
	{
		base.mainUpdate();
		_fsm.execute();
	}

	protected override void mainDestroy()
	{
		base.mainDestroy();
		// The handle is cleared only when a ResourceManager exists to unload it.
		if (_commomResHdl != null)
		{
			ResourceManager instance = SingletonBaseWithGameObject<ResourceManager>.getInstance();
			if (instance != null)
			{
				instance.unload(_commomResHdl);
				_commomResHdl = null;
			}
		}
	}

	protected override void sendMoveSceneMessage(string sceneName)
	{
		switch (sceneName)
		{
		// Returning to GPMainMenu slides; every other scene fades.
		case "GPMainMenu":
			SingletonBaseWithGameObject<GameSceneManager>.getInstance().moveScene(sceneName, SceneTransition.TransitionType.SLIDE);
			break;
		default:
			SingletonBaseWithGameObject<GameSceneManager>.getInstance().moveScene(sceneName, SceneTransition.TransitionType.FADE);
			break;
		}
	}

	private void entryInit(FsmSystem fsm)
	{
		SaveDataManager.SystemData systemData = SingletonBaseWithGameObject<SaveDataManager>.getInstance().systemData;
		_isMatchWithAnyone = systemData.getVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.MATCH_WITH_ANYONE);
		_isFixMultiBattleCamera = systemData.getVariousSetting(SaveDataManager.SystemData.VARIOUS_SETTING.FIX_MULTI_BATTLE_CAMERA);
		_networkRandomMatching = (NetworkManager.RandomMatchSettings.TYPE)systemData.networkRandomMatchingType;
		_storyCamera = systemData.storyCameraOperationType;
		_envEasySetting = systemData.getSteamSettingAt(0);
		// The resolution index comes from the current Screen.width, not from saved slot 1. It is
		// the first row whose first value equals the width, or 0 if no row matches. Example: if
		// row 2 starts with the current width, the index is 2. If this index differs from saved
		// slot 1, movePreviousSceneOfSave sees a change and saves even when nothing was edited.
		_envResolutionSetting = 0;
		for (int i = 0; i < OptionUI.ENV_RESOLUTION_VALUE.Length; i++)
		{
			if (OptionUI.ENV_RESOLUTION_VALUE[i][0] == Screen.width)
			{
				_envResolutionSetting = i;
				break;
			}
		}
		_envTextureSetting = systemData.getSteamSettingAt(2);
		_envAntiAliasSetting = systemData.getSteamSettingAt(3);
		_envShadowSetting = systemData.getSteamSettingAt(4);
		_envLightSetting = systemData.getSteamSettingAt(5);
		_envWarningFPSSetting = systemData.getSteamSettingAt(6) != 0;
		ResourceManager instance = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		// Loading is polled in execInit through isLoaded.
		_commomResHdl = instance.load("ui/common");
		if (_ui != null)
		{
			_ui.init(this);
		}
	}

	private FsmSystem.ACTION execInit(FsmSystem fsm)
	{
		// Stays in init until GameSceneManager reports isWait and the common resources have
		// loaded.
		if (!SingletonBaseWithGameObject<GameSceneManager>.getInstance().isWait)
		{
			return FsmSystem.ACTION.END;
		}
		ResourceManager instance = SingletonBaseWithGameObject<ResourceManager>.getInstance();
		if (!instance.isLoaded(_commomResHdl))
		{
			return FsmSystem.ACTION.END;
		}
		Sprite asset = instance.getAsset<Sprite>(_commomResHdl, "Option_icon_EnvironmentSetting");
		// Icons are found by absolute hierarchy path; if an object or Image is missing, that icon
		// keeps its current sprite.
		GameObject gameObject = GameObject.Find("/Option/UIRoot/Canvas/MenuButton/EnvSetting/Button/Icon");
		if (gameObject != null)
		{
			Image component = gameObject.GetComponent<Image>();
			if (component != null)
			{
				component.sprite = asset;
			}
		}
		asset = instance.getAsset<Sprite>(_commomResHdl, "Option_icon_GameExit");
		gameObject = GameObject.Find("/Option/UIRoot/Canvas/MenuButton/GameExit/Button/Icon");
		if (gameObject != null)
		{
			Image component2 = gameObject.GetComponent<Image>();
			if (component2 != null)
			{
				component2.sprite = asset;
			}
		}
		fsm.next();
		return FsmSystem.ACTION.END;
	}

	private void entryOpen(FsmSystem fsm)
	{
		GameSceneManager instance = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		// Opens with a 0.5 s SAME_CLOSE transition; execOpen waits for the fade to end.
		instance.open(SceneTransition.TransitionType.SAME_CLOSE, 0.5f, false);
	}

	private FsmSystem.ACTION execOpen(FsmSystem fsm)
	{
		if (SingletonBaseWithGameObject<GameSceneManager>.getInstance().isFade)
		{
			return FsmSystem.ACTION.END;
		}
		fsm.next();
		return FsmSystem.ACTION.END;
	}

	private void entryStartReset(FsmSystem fsm)
	{
		// The fade-out and the BGM stop both last 0.5 s.
		SingletonBaseWithGameObject<GameSceneManager>.getInstance().close(SceneTransition.TransitionType.FADE, 0.5f, false);
		SingletonBaseWithGameObject<SoundManager>.getInstance().stopBGM(0.5f);
	}

	private FsmSystem.ACTION execStartReset(FsmSystem fsm)
	{
		// Waits for the fade and for the save started in changeLanguage before resetting.
		if (SingletonBaseWithGameObject<GameSceneManager>.getInstance().isFade || SingletonBaseWithGameObject<SaveDataManager>.getInstance().isWorking)
		{
			return FsmSystem.ACTION.END;
		}
		ResetUtility.resetStart();
		fsm.setState("moveScene");
		// Unlike the other handlers, this one returns CONTINUE after switching to moveScene.
		return FsmSystem.ACTION.CONTINUE;
	}

	protected override void onInvitation()
	{
		// An invitation always returns to a main menu, GPMainMenu when invited to GP, and uses the
		// same save-then-leave path.
		_previousScene = "MainMenu";
		if (isInvitedToGP)
		{
			_previousScene = "GPMainMenu";
		}
		movePreviousSceneOfSave();
	}
}
