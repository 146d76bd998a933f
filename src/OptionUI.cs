/*
 * Runs an options screen: init copies the saved sound, vibration, matchmaking, camera, language
 * and graphics values held by an OptionScene into Unity UI sliders and toggles, and the onChange
 * handlers write later user changes back to that scene. Sliders carry integer step indexes, and
 * each index picks a locale string ID from the static tables plus a state for the left and right
 * arrows. While the code itself moves controls, it raises _isSettingToDefault and
 * _disableArrowAnimation. The handlers that fire from those moves then skip sounds, captions and
 * further cascades. The easy-preset slider and the texture, anti-alias, shadow and light sliders
 * are kept in step both ways, through EASY_SETTING_TABLE. Handlers do nothing until init finishes,
 * because they all check _isInitialized first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

//=============================================================================
/**
 *	@file	OptionUI.cs
 *
 *	@brief	オプションUI
 *
 *	@date	2017.2.24 Fri.
 */
//=============================================================================

/**
 *	@class	OptionUI
 *
 *	@brief	オプションUI
 *
 *	@date	2017.2.24 Fri.
 */
//=============================================================================
public partial class OptionUI : AbstractUIBase
{
	//==============================================================================
	// 定数
	//==============================================================================
	private const string SAMPLE_VOICE_CHAR_KEY = "white";	//!< ボイスチェック用キャラクター

	/// <summary>
	/// Caption locale IDs indexed by the byte value of the random-match type.
	/// setNetworkMatchingSettingCaption logs a warning instead of indexing when the type is outside
	/// these four entries.
	/// </summary>
	private static readonly int[] MATCH_MAKING_CAPTIONS = new int[] { 672, 673, 674, 675 };
	/// <summary>
	/// Label IDs shown beside the story camera slider, one per step. Step 0 is the value
	/// onPushDefaultSetting restores.
	/// </summary>
	private static readonly int[] STORY_CAMERA_TEXTS = new int[] { 694, 691, 692, 693 };
	/// <summary>
	/// Caption IDs for the story camera steps, in the same order as STORY_CAMERA_TEXTS.
	/// </summary>
	private static readonly int[] STORY_CAMERA_CAPTIONS = new int[] { 698, 695, 696, 697 };
	/// <summary>
	/// Preset label IDs. The last entry is the same ID that setEnvEasySetting writes directly for
	/// index -1, when no preset matches the detail settings.
	/// </summary>
	private static readonly int[] ENV_EASY_TEXTS = new int[] { 753, 752, 751, 754 };
	/// <summary>
	/// Caption IDs for the three presets only; the caption for index -1 is hard-coded in
	/// setEnvEasyCaption and setEnvEasySetting.
	/// </summary>
	private static readonly int[] ENV_EASY_CAPTIONS = new int[] { 755, 756, 757 };
	/// <summary>
	/// Label IDs for the resolution steps, in the same order as ENV_RESOLUTION_VALUE.
	/// </summary>
	private static readonly int[] ENV_RESOLUTION_TEXTS = new int[] { 759, 760, 761, 762, 763 };
	private static readonly int[] ENV_RESOLUTION_CAPTIONS = new int[] { 764, 765, 766, 767, 768 };
	/// <summary>
	/// Width and height pairs in ascending width. init caps the resolution slider at the last entry
	/// no wider than 1920, so with this table only indexes 0 to 2 are reachable.
	/// setEnvResolutionSetting passes the chosen pair to Screen.SetResolution.
	/// </summary>
	public static readonly int[][] ENV_RESOLUTION_VALUE = new int[][]
	{
		new int[] { 1280, 720 },
		new int[] { 1600, 900 },
		new int[] { 1920, 1080 },
		new int[] { 2560, 1440 },
		new int[] { 3840, 2160 }
	};
	/// <summary>
	/// Texture labels, one per step. The step values match the TEXTURE column of
	/// EASY_SETTING_TABLE, which ranges 0 to 2.
	/// </summary>
	private static readonly int[] ENV_TEXTURE_TEXTS = new int[] { 769, 770, 771 };
	private static readonly int[] ENV_TEXTURE_CAPTIONS = new int[] { 772, 773, 774 };
	/// <summary>
	/// Anti-alias labels, three steps, matching the ANTI_ALIAS column of the preset table.
	/// </summary>
	private static readonly int[] ENV_AA_TEXTS = new int[] { 775, 776, 777 };
	private static readonly int[] ENV_AA_CAPTIONS = new int[] { 778, 779, 780 };
	/// <summary>
	/// Shadow labels, three steps, matching the SHADOW column of the preset table.
	/// </summary>
	private static readonly int[] ENV_SHADOW_TEXTS = new int[] { 781, 782, 783 };
	private static readonly int[] ENV_SHADOW_CAPTIONS = new int[] { 784, 785, 786 };
	/// <summary>
	/// Light has only two steps, 0 and 1, which is also the range its preset column uses.
	/// </summary>
	private static readonly int[] ENV_LIGHT_TEXTS = new int[] { 790, 791 };
	private static readonly int[] ENV_LIGHT_CAPTIONS = new int[] { 792, 793 };

	//==============================================================================
	// 型
	//==============================================================================
	//! オプションメニューのタイトル
	[Serializable]
	public struct OptionMenuTitles
	{
		/// <summary>
		/// Title objects that closeDialog and onCancelConfirmationDialog hide all together.
		/// </summary>
		public GameObject settings;
		public GameObject language;
		public GameObject help;
		public GameObject gpHelp;
		public GameObject copyRight;
		public GameObject profile;
		public GameObject environment;

		//! 全てのアクティブ状態を設定
		public void setActiveAll( bool active )
		{
			// Each slot is checked for null, so a prefab may leave any title unassigned without
			// error.
			if( settings != null )
			{
				settings.SetActive( active );
			}
			if( language != null )
			{
				language.SetActive( active );
			}
			if( help != null )
			{
				help.SetActive( active );
			}
			if( gpHelp != null )
			{
				gpHelp.SetActive( active );
			}
			if( copyRight != null )
			{
				copyRight.SetActive( active );
			}
			if( profile != null )
			{
				profile.SetActive( active );
			}
			if( environment != null )
			{
				environment.SetActive( active );
			}
		}
	}

	//! オプションメニュー
	[Serializable]
	public struct OptionMenus
	{
		/// <summary>
		/// Menu panels that openDialog hides as a group and closeDialog shows again.
		/// </summary>
		public GameObject settingMenu;
		public GameObject languageMenu;
		public GameObject helpMenu;
		public GameObject gpHelpMenu;
		public GameObject copyRight;
		public GameObject title;
		public GameObject onlineDocument;
		public GameObject gpOnlineDocument;
		public GameObject profileSettings;
		public GameObject environmentSettingMenu;
		public GameObject gameExitMenu;

		//! 全てのアクティブ状態を設定
		public void setActiveAll( bool active )
		{
			// Unassigned panels are skipped, so the group toggle works with any subset of panels
			// wired up.
			if( settingMenu != null )
			{
				settingMenu.SetActive( active );
			}
			if( languageMenu != null )
			{
				languageMenu.SetActive( active );
			}
			if( helpMenu != null )
			{
				helpMenu.SetActive( active );
			}
			if( gpHelpMenu != null )
			{
				gpHelpMenu.SetActive( active );
			}
			if( copyRight != null )
			{
				copyRight.SetActive( active );
			}
			if( title != null )
			{
				title.SetActive( active );
			}
			if( onlineDocument != null )
			{
				onlineDocument.SetActive( active );
			}
			if( gpOnlineDocument != null )
			{
				gpOnlineDocument.SetActive( active );
			}
			if( profileSettings != null )
			{
				profileSettings.SetActive( active );
			}
			if( environmentSettingMenu != null )
			{
				environmentSettingMenu.SetActive( active );
			}
			if( gameExitMenu != null )
			{
				gameExitMenu.SetActive( active );
			}
		}
	}

	//! トグルの画像
	[Serializable]
	public struct ToggleImages
	{
		/// <summary>
		/// Four optional graphics that together show a toggle's on or off look.
		/// </summary>
		public GameObject onImageWhenEnable;
		public GameObject onImageWhenDisable;
		public GameObject offImageWhenEnable;
		public GameObject offImageWhenDisable;

		//! 状態に応じた画像の切り替え
		public void set( bool isOn )
		{
			// onImageWhenEnable and offImageWhenDisable follow isOn, and the other two follow its
			// inverse. For isOn true, the first and last objects show and the middle two hide.
			if( onImageWhenEnable != null )
			{
				onImageWhenEnable.SetActive( isOn );
			}
			if( onImageWhenDisable != null )
			{
				onImageWhenDisable.SetActive( !isOn );
			}
			if( offImageWhenEnable != null )
			{
				offImageWhenEnable.SetActive( !isOn );
			}
			if( offImageWhenDisable != null )
			{
				offImageWhenDisable.SetActive( isOn );
			}
		}
	}

	//! 確認ダイアログのモード
	public enum CONFIRM_DIALOG_MODE
	{
		/// <summary>
		/// No case in onSubmitConfirmationDialog or onCancelConfirmationDialog matches this value,
		/// so both do nothing in this mode.
		/// </summary>
		NONE,
		FORCIBLY_AS_SET_SIDEWAYS,
		CHANGE_LANGUAGE,
		CHANGE_PROFILE,
		GAME_EXIT,
	}

	//! 環境設定メニュー
	[Serializable]
	public struct EnvSettingsMenus
	{
		/// <summary>
		/// easySettingSlider's minValue moves between -1 and 0: -1 lets it show the state where no
		/// preset matches the detail settings.
		/// </summary>
		public Slider easySettingSlider;
		public Slider resolutionSlider;
		public Slider textureSlider;
		public Slider antiAliasSlider;
		public Slider shadowSlider;
		public Slider lightSlider;
		public Toggle warningFPSToggle;
		public Toggle windowModeToggle;
	}

	//! 言語設定
	[Serializable]
	public struct LanguageSetting
	{
		/// <summary>
		/// Pairs a language with the sprite shown while it is the chosen entry. initDispLanguage
		/// finds the current language by matching this field.
		/// </summary>
		public LocaleManager.LANGUAGE language;
		public Sprite sprite;
	}

	//! 設定メニュー
	[Serializable]
	public struct SettingsMenus
	{
		public Slider bgmSlider;
		public Slider seSlider;
		public Slider voiceSlider;
		public Toggle vibrationToggle;
		public Toggle fixBattleCameraToggle;
		public Slider networkRandomMatchingType;
		public Slider storyCameraType;
	}

	//==============================================================================
	// 変数
	//==============================================================================
	[SerializeField]
	private LanguageSetting[] _languageSettings;
	[SerializeField]
	private ScrollRect _copyRightScroll;
	[SerializeField]
	private Text _copyRightText;
	[SerializeField]
	private LocaleString _caption;
	[SerializeField]
	private Toggle _matchWithAnyoneToggle;
	/// <summary>
	/// init sets this at its very end. Every handler returns until then, so slider and toggle
	/// events fired while init fills in the controls are ignored.
	/// </summary>
	[SerializeField]
	private bool _isInitialized;
	[SerializeField]
	private Text _confirmationDialogText;
	[SerializeField]
	private Image _languageImage;
	[SerializeField]
	private LocaleString _storyCameraText;
	[SerializeField]
	private ArrowAnimators _storyCameraArrow;

	/// <summary>
	/// Scene object that holds the stored setting values; the handlers read and write it directly.
	/// </summary>
	private OptionScene _scene;
	/// <summary>
	/// Chosen by one of the setConfirmDialogMode methods before the dialog is used, then dispatched
	/// on in onSubmitConfirmationDialog and onCancelConfirmationDialog.
	/// </summary>
	private CONFIRM_DIALOG_MODE _confirmDialogMode;
	/// <summary>
	/// Index into _languageSettings of the language currently shown. It only reaches the scene when
	/// a CHANGE_LANGUAGE confirmation is submitted.
	/// </summary>
	private int _curLanguageSettingIndex;
	/// <summary>
	/// Raised while code assigns control values itself. The value-changed handlers fired by those
	/// assignments still store the value, but they skip sounds, captions and the preset re-check.
	/// </summary>
	private bool _isSettingToDefault;
	/// <summary>
	/// Last story camera step applied; the next step is compared with it to pick the left or right
	/// arrow animation.
	/// </summary>
	private int _prevStoryCameraIndex;

	[SerializeField]
	private LocaleString _envEasyText;
	[SerializeField]
	private ArrowAnimators _envEasyArrow;
	[SerializeField]
	private LocaleString _envResolutionText;
	[SerializeField]
	private ArrowAnimators _envResolutionArrow;
	[SerializeField]
	private LocaleString _envTextureText;
	[SerializeField]
	private ArrowAnimators _envTextureArrow;
	[SerializeField]
	private LocaleString _envAntiAliasText;
	[SerializeField]
	private ArrowAnimators _envAntiAliasArrow;
	[SerializeField]
	private LocaleString _envShadowText;
	[SerializeField]
	private ArrowAnimators _envShadowArrow;
	[SerializeField]
	private LocaleString _envLightText;
	[SerializeField]
	private ArrowAnimators _envLightArrow;

	/// <summary>
	/// Last applied step for each graphics slider, used the same way to choose the arrow animation
	/// direction.
	/// </summary>
	private int _prevEnvEasyIndex;
	private int _prevEnvResolutionIndex;
	private int _prevEnvTextureIndex;
	private int _prevEnvAntiAliasIndex;
	private int _prevEnvShadowIndex;
	private int _prevEnvLightIndex;
	/// <summary>
	/// Raised together with _isSettingToDefault during preset cascades. It also stops arrow
	/// animations, detail captions and the two toggles' submit sounds.
	/// </summary>
	private bool _disableArrowAnimation;
	/// <summary>
	/// Frame countdown Update uses before it resyncs the window-mode toggle with Screen.fullScreen.
	/// </summary>
	private int _changeWindowModeWait;

	[SerializeField]
	private OptionMenuTitles _optionMenuTitles;
	[SerializeField]
	private OptionMenus _optionMenus;
	[SerializeField]
	private SettingsMenus _settingsMenus;
	[SerializeField]
	private ToggleImages _vibrationToggleImages;
	[SerializeField]
	private ToggleImages _fixBattleCameraImages;

	/// <summary>
	/// Handle of the sample voice last started, so moving the voice slider again can stop it before
	/// a new sample plays.
	/// </summary>
	private int _voiceId = SoundManager.INVALID_ID;

	[SerializeField]
	private EnvSettingsMenus _envSettingsMenus;
	[SerializeField]
	private ToggleImages _warningFPSToggleImages;
	[SerializeField]
	private ToggleImages _windowModeToggleImages;

	//==============================================================================
	// 関数(非Static)
	//==============================================================================
    //! 初期化
    public void init(OptionScene scene)
    {
		// _isInitialized is still false through this whole method, so the handlers fired as each
		// control gets its value return early. The controls show the stored values without writing
		// them back or playing sounds.
		_scene = scene;

		SoundManager soundMgr = SoundManager.getInstance();

		// BGM音量を表記
		this.setSliderValue( _settingsMenus.bgmSlider, soundMgr.getMasterVolume( "BGM" ) );

		// SE音量を表記
		this.setSliderValue( _settingsMenus.seSlider, soundMgr.getMasterVolume( "SE" ) );
		
		// VOICE音量を表記
		this.setSliderValue( _settingsMenus.voiceSlider, soundMgr.getMasterVolume( "VOICE" ) );

		// バイブレーション
		if( _settingsMenus.vibrationToggle != null )
		{
			// The toggle and its images both mirror the input adapter's current vibration flag.
			InputAdapter inputAdapter = InputAdapter.getInstance();
			_settingsMenus.vibrationToggle.isOn = inputAdapter.isVibratable;

			_vibrationToggleImages.set( inputAdapter.isVibratable );
		}
		
		// マルチバトルにおける相手探索の有無
		if( _matchWithAnyoneToggle != null &&
			_scene != null )
		{
			_matchWithAnyoneToggle.isOn = _scene.isMatchWithAnyone;
		}

		if( _settingsMenus.fixBattleCameraToggle != null )
		{
			_settingsMenus.fixBattleCameraToggle.isOn = _scene.isFixMultiBattleCamera;
			_fixBattleCameraImages.set( _scene.isFixMultiBattleCamera );
		}

		// ネットワークマッチング設定
		this.setSliderStep( _settingsMenus.networkRandomMatchingType, (int)_scene.networkRandomMatching );
		
		// ストーリーカメラ設定
		this.setStoryCameraSlider( _scene.storyCamera );

		// 著作権テキストの調整
		if( _copyRightText != null &&
			_copyRightScroll != null )
		{
			_copyRightText.rectTransform.sizeDelta = new Vector2( _copyRightText.rectTransform.sizeDelta.x, _copyRightText.preferredHeight );
			_copyRightScroll.content.sizeDelta = _copyRightText.rectTransform.sizeDelta;
		}

		// 現在の言語表示
		this.initDispLanguage();

		// force redraws the preset slider even when the stored preset already matches. It works
		// out the preset from the scene's detail values, not from the sliders, so it can run
		// before those sliders are filled in.
		ChangeEasySettingByOther( true );

		// These run before _isInitialized is set, so each one draws its label and arrows but shows
		// no caption.
		this.setEnvTextureSlider( _scene.envTextureSetting );
		this.setEnvAntiAliasSlider( _scene.envAntiAliasSetting );
		this.setEnvShadowSlider( _scene.envShadowSetting );
		this.setEnvLightSlider( _scene.envLightSetting );

		if ( _envSettingsMenus.warningFPSToggle != null )
		{
			_envSettingsMenus.warningFPSToggle.isOn = _scene.envWarningFPSSetting;
			_warningFPSToggleImages.set( _scene.envWarningFPSSetting );
		}

		if( _envSettingsMenus.windowModeToggle != null )
		{
			// The toggle means windowed mode, so it is the inverse of fullscreen.
			_envSettingsMenus.windowModeToggle.isOn = !Screen.fullScreen;
			_windowModeToggleImages.set( !Screen.fullScreen );
		}

		// Finds the first resolution wider than 1920. With the table above, index 3 (2560 wide)
		// stops the loop, so maxIndex is 3. If no entry were wider, maxIndex would stay at the
		// table length.
		int maxIndex = ENV_RESOLUTION_VALUE.Length;
		for( int i = 0; i < ENV_RESOLUTION_VALUE.Length; i++ )
		{
			int x = ENV_RESOLUTION_VALUE[i][0];
			if (x <= 1920)
			{
				continue;
			}
			maxIndex = i;
			break;
		}

		// Slider steps run from 0 to maxIndex - 1, here 0 to 2, so resolutions above 1920 wide
		// cannot be selected.
		_envSettingsMenus.resolutionSlider.maxValue = maxIndex - 1;
		this.setEnvResolutionSlider( _scene.envResolutionSetting );

		_isInitialized = true;
		_isSettingToDefault = false;
    }
	
    //! 前の画面に戻る
    public void movePreviousScene()
    {
		// Without a scene there is nothing to save or navigate from, so the call is ignored.
		if( _scene == null )
		{
			return;
		}
		
		_scene.movePreviousSceneOfSave();
    }

    //! ダイアログ開く
    public void openDialog( Dialog dialog )
    {
		if( dialog == null )
		{
			return;
		}
		
		// Hides the other menu panels while the dialog is up. The titles keep their current state.
		dialog.open();
		
		// その他のメニューを非表示にする
		_optionMenus.setActiveAll( false );
    }

    //! ダイアログ閉じる
    public void closeDialog( Dialog dialog )
    {
		// Menus are restored and every title hidden even when no dialog is passed in.
		_optionMenus.setActiveAll( true );
		_optionMenuTitles.setActiveAll( false );

		if( dialog == null )
		{
			return;
		}
		
		dialog.close();
    }
	
    //! オンライン説明書開く
    public void openOnlineDocument( string localeKey )
    {
		// The key is looked up in the locale table, so each language can point to its own page.
		string url = string.Empty;
		LocaleManager localeMgr = LocaleManager.getInstance();
		if( localeMgr != null )
		{
			url = localeMgr.tbl.getLocaleDataVal( localeKey );
		}

		// A missing manager or an empty entry leaves url empty, and then no page opens.
		if( string.IsNullOrEmpty( url ) )
		{
			return;
		}
		
		if( _scene != null )
		{
			_scene.showWebPage( url );
		}
    }
	
    //! プロフィールを開く
    public void openProfileSettings()
    {
    }
	
    //! キャプションのセット
    public void setCaptionText( string key )
    {
		// The key is passed to the caption as is, with no check that it exists.
		if( _caption == null )
		{
			return;
		}
		
		_caption.setLocaleString( key );
    }

    //! オブジェクトをアクティブ化
    public void activateObject( GameObject obj )
     {
		this.setObjectActive( obj, true );
	}
	
    //! オブジェクトを非アクティブ化
    public void deactivateObject( GameObject obj )
	{
		this.setObjectActive( obj, false );
	}
	
    //! BGM音量変更
    public void onChangeBgmVolume( Slider slider )
    {
		// Blocks the call that init makes while it sets the slider from the stored volume.
		if( _isInitialized == false )
		{
			return;
		}
		
		// カーソル移動音
		this.playMoveCurosorSE();
		
		// The master volume is taken from normalizedValue, so it stays in 0 to 1 whatever range
		// the slider is set to.
		this.setVolumeBySlider( "BGM", slider );
    }

    //! SE音量変更
    public void onChangeSeVolume( Slider slider )
    {
		if( _isInitialized == false )
		{
			return;
		}
		
		// カーソル移動音
		this.playMoveCurosorSE();
		
		this.setVolumeBySlider( "SE", slider );
    }

    //! VOICE音量変更
    public void onChangeVoiceVolume( Slider slider )
    {
		if( _isInitialized == false )
		{
			return;
		}
		
		// ボイス再生
		CharacterVoiceDataTable characterVoices = CharacterDataManager.getInstance().characterVoices;
		if( characterVoices != null )
		{
			CharacterVoiceDataTable.CharacterVoiceData voiceData = characterVoices.findByCharKey( SAMPLE_VOICE_CHAR_KEY );
			if( voiceData != null )
			{
				this.playVoice( voiceData.volumeCheck );
			}
		}
		
		// 音量調整
		this.setVolumeBySlider( "VOICE", slider );
    }
	
    //! バイブレーション変更
    public void onChangeVibration( Toggle toggle )
    {
		if( _isInitialized == false )
		{
			return;
		}
		
		if( toggle == null )
		{
			return;
		}
		
		// No sound plays while onPushDefaultSetting is resetting this toggle.
		if( _isSettingToDefault == false )
		{
			this.playSubmitSE();
		}

		bool isOn = toggle.isOn;
		
		// 変更
		InputAdapter inputAdapter = InputAdapter.getInstance();
		// Stores the new flag first, then runs a vibration and updates the images.
		inputAdapter.isVibratable = isOn;

		// 実際にバイべ設定
		VibrationUtility.vibration( 0, VibrationUtility.VIB_TYPE.DEFAULT, 0.25f, 0.0f, 0.0f, 0.0f );
		
		// 画像の調整
		_vibrationToggleImages.set( isOn );
    }

    //! マルチバトルにおける相手探索の有無変更
    public void onChangeMatchWithAnyone( Toggle toggle )
    {
		if( _isInitialized == false )
		{
			return;
		}
		
		if( toggle == null )
		{
			return;
		}
		
		if( _scene == null )
		{
			return;
		}
		
		// Unlike the other toggles, this one always plays the submit sound; onPushDefaultSetting
		// never changes it.
		this.playSubmitSE();

		// 変更
		_scene.isMatchWithAnyone = toggle.isOn;
    }

    //! マルチバトルにおけるカメラ固定変更
    public void onChangeFixMultiBattleCamera( Toggle toggle )
    {
		if( _isInitialized == false ||
			toggle == null ||
			_scene == null )
		{
			return;
		}
		
		if( _isSettingToDefault == false )
		{
			this.playSubmitSE();
		}

		bool isOn = toggle.isOn;
		
		// 変更
		_scene.isFixMultiBattleCamera = isOn;
		
		// 画像の調整
		_fixBattleCameraImages.set( isOn );
    }

    //! ネットワークマッチング設定選択
    public void onSelectNetworkMatchingSetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}

		// The byte cast truncates the float value, for example 2.0 becomes type 2. This handler
		// only shows the caption; the value is stored in onChangeNetworkRandomMatchingSetting.
		this.setNetworkMatchingSettingCaption( (NetworkManager.RandomMatchSettings.TYPE)((byte)slider.value) );
    }

    //! ストーリーカメラ設定選択
    public void onSelectStoryCameraSetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}
		
		// Shows the caption for the highlighted step only; the value is stored in
		// onChangeStoryCameraSetting.
		this.setStoryCameraSettingCaption( Mathf.RoundToInt( slider.value ) );
    }

    //! ネットワークマッチング設定変更
    public void onChangeNetworkRandomMatchingSetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}
		
		// 変更
		NetworkManager.RandomMatchSettings.TYPE type = (NetworkManager.RandomMatchSettings.TYPE)((byte)slider.value);
		// Stored even during a default reset, so the reset value is kept.
		_scene.networkRandomMatching = type;

		// The sound and caption play only for user changes, not during onPushDefaultSetting.
		if( _isSettingToDefault == false )
		{
			// カーソル音
			UIUtility.playUISE( "SE_sys_cmn_02" );
			this.setNetworkMatchingSettingCaption( type );
		}
    }
	
    //! ストーリーカメラ設定変更
    public void onChangeStoryCameraSetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}
		
		// 変更
		int index = Mathf.RoundToInt( slider.value );

		if( _isSettingToDefault == false )
		{
			// カーソル音
			UIUtility.playUISE( "SE_sys_cmn_02" );
			this.playMoveCurosorSE();

			// During a default reset this call is skipped here, because setStoryCameraSlider calls
			// setStoryCameraSetting itself.
			this.setStoryCameraSetting( slider, index );
		}

		// Stored after the label update, so the scene always holds the latest step, including
		// during a reset.
		_scene.storyCamera = index;
    }

    //! 標準設定にする
    public void onPushDefaultSetting()
    {
		// While this flag is raised, each control assignment below fires its handler, which stores
		// the value without sounds or captions. The graphics, language and window settings are
		// left as they are.
		_isSettingToDefault = true;

		// サウンド
		this.setSliderValue( _settingsMenus.bgmSlider, 0.9f );
		// 0.9 is a normalized value, so the volume handlers receive 0.9 whatever the slider's
		// range.
		this.setSliderValue( _settingsMenus.seSlider, 0.9f );
		this.setSliderValue( _settingsMenus.voiceSlider, 0.9f );
		
		var toggle = _settingsMenus.vibrationToggle;
		if( toggle != null )
		{
			toggle.isOn = true;
		}

		toggle = _settingsMenus.fixBattleCameraToggle;
		if( toggle != null )
		{
			toggle.isOn = false;
		}

		// ネットワークランダムマッチ
		this.setSliderStep( _settingsMenus.networkRandomMatchingType, (int)NetworkManager.RandomMatchSettings.TYPE.GOOD );

		// Story camera returns to step 0. Because the flag is still raised, its caption is not
		// changed.
		this.setStoryCameraSlider( 0 );

		// Lowered only after every control is set, so none of the handlers above plays a sound.
		_isSettingToDefault = false;
    }

    //! 確認ダイアログの表示テキスト変更
    public void setConfirmationDialogText( string localeKey )
    {
		if( _confirmationDialogText == null )
		{
			return;
		}

		string text = LocaleManager.getInstance().tbl.getLocaleDataVal( localeKey );
		// When the key has no entry, the key itself is shown instead of blank text.
		_confirmationDialogText.text = ( string.IsNullOrEmpty( text ) ) ? localeKey : text;
    }
	
    //! 確認ダイアログを送信
    public void onSubmitConfirmationDialog()
    {
		switch( _confirmDialogMode )
		{
		case CONFIRM_DIALOG_MODE.FORCIBLY_AS_SET_SIDEWAYS:
			{
				InputAdapter.getInstance().setAllAssignmentModeSingle();
			}
			break;

		case CONFIRM_DIALOG_MODE.CHANGE_LANGUAGE:
			{
				this.onSelectLanguage();
			}
			break;

		case CONFIRM_DIALOG_MODE.CHANGE_PROFILE:
			{
				// The profile change is left entirely to the scene.
				_scene.changeProfile();
			}
			break;
		
		case CONFIRM_DIALOG_MODE.GAME_EXIT:
			{
				// ゲーム終了
				Application.Quit();
			}
			break;
		}
    }
	
    //! 確認ダイアログを取り消し
    public void onCancelConfirmationDialog()
    {
		// Only the profile and exit modes restore the menus here. Cancelling the other modes
		// leaves the panels as they are.
		switch( _confirmDialogMode )
		{
		case CONFIRM_DIALOG_MODE.CHANGE_PROFILE:
			{
				// その他のメニューを表示する
				_optionMenus.setActiveAll( true );
				_optionMenuTitles.setActiveAll( false );
			}
			break;

		case CONFIRM_DIALOG_MODE.GAME_EXIT:
			{
				// その他のメニューを表示する
				_optionMenus.setActiveAll( true );
				_optionMenuTitles.setActiveAll( false );
			}
			break;
		}
    }
	
    //! 確認ダイアログモードを未指定にする
    public void setConfirmDialogModeNone()
    {
		_confirmDialogMode = CONFIRM_DIALOG_MODE.NONE;
    }

    //! 確認ダイアログモードを「強制的に横持ち」に変更
    public void setConfirmDialogModeForciblyAsSetSideways()
    {
		_confirmDialogMode = CONFIRM_DIALOG_MODE.FORCIBLY_AS_SET_SIDEWAYS;
    }

    //! 確認ダイアログモードを「言語変更」に変更
    public void setConfirmDialogModeChangeLanguage()
    {
		_confirmDialogMode = CONFIRM_DIALOG_MODE.CHANGE_LANGUAGE;
    }

    //! 確認ダイアログモードを「プロフィール」に変更
    public void setConfirmDialogModeChangeProfile()
    {
		_confirmDialogMode = CONFIRM_DIALOG_MODE.CHANGE_PROFILE;
    }
	
    //! 表示言語の初期化
    public void initDispLanguage()
    {
		if( _languageSettings == null )
		{
			return;
		}
		
		// FindIndex returns -1 when no entry has the current language, and the isValidIndex check
		// below then stops the update.
		LocaleManager.LANGUAGE language = LocaleManager.toLanguageDef( LocaleManager.getLanguageCode() );

		int index = System.Array.FindIndex( _languageSettings, ( LanguageSetting setting ) => setting.language == language );
		
		if( _languageSettings.isValidIndex( index ) == false )
		{
			return;
		}
		
		// The offset is taken relative to the current index, so changeDispLanguage lands exactly
		// on index. For example, current 2 and target 0 give offset -2, and (2 + n - 2) % n is 0.
		this.changeDispLanguage( index - _curLanguageSettingIndex );
    }
	
    //! 表示言語の変更
    public void changeDispLanguage( int offset )
    {
		if( _languageSettings == null ||
			_languageImage == null )
		{
			return;
		}
		
		// Wraps in both directions. With 3 languages, current 0 and offset -1: (0 + 3 + -1) % 3 =
		// 2. Taking offset % Length first keeps the sum non-negative for offsets of any size, so
		// -4 acts like -1.
		_curLanguageSettingIndex = ( _curLanguageSettingIndex + _languageSettings.Length + ( offset % _languageSettings.Length ) ) % _languageSettings.Length;

		LanguageSetting setting = _languageSettings[_curLanguageSettingIndex];
		_languageImage.sprite = setting.sprite;
		// Sprites may differ in size, so the image takes each sprite's native size.
		_languageImage.SetNativeSize();
    }
	
    //! オブジェクトのアクティブ状態の切り替え
    private void setObjectActive( GameObject obj, bool value )
    {
		if( obj == null )
		{
			return;
		}
		
		obj.SetActive( value );
    }
	
    //! スライダーに応じた音量調整
    private void setVolumeBySlider( string masterName, Slider slider )
    {
		if( slider == null )
		{
			return;
		}
		
		// normalizedValue maps the slider's position onto 0 to 1 whatever its min and max are.
		float value = slider.normalizedValue;

		SoundManager.getInstance().setMasterVolume( masterName, value );
    }

    //! スライダーの値を設定
    private void setSliderValue( Slider slider, float value )
    {
		if( slider == null )
		{
			return;
		}

		// Writes through normalizedValue, so a stored 0 to 1 volume is placed correctly on a
		// slider of any range.
		slider.normalizedValue = value;
    }

    //! スライダーのステップを設定
    private void setSliderStep( Slider slider, int step )
    {
		if( slider == null )
		{
			return;
		}

		// Writes the raw step value; the step is not checked against the slider's range here.
		slider.value = step;
    }

    //! ストーリーカメラスライダーを設定
    private void setStoryCameraSlider( int value )
    {
		Slider slider = _settingsMenus.storyCameraType;
		if( slider == null )
		{
			return;
		}
		
		// Assigning the value fires onChangeStoryCameraSetting once init has run. The direct call
		// below draws the label and arrows even when that handler skips them because of a default
		// reset or init.
		slider.value = value;
		
		this.setStoryCameraSetting( slider, value );
    }

	//! 音声再生
	private void playVoice( string[] labelNames )
	{
		SoundManager soundManager = SoundManager.getInstance();
		
		// Stops the previous sample only if it is still playing, so repeated slider moves do not
		// stack voices.
		if( _voiceId != SoundManager.INVALID_ID &&
			soundManager.isPlaying( _voiceId ) )
		{
			soundManager.stop( _voiceId );
		}
		
		// Picks one of the given labels at random and keeps its handle for the next call.
		_voiceId = soundManager.playRandom( labelNames );
	}
	
    //! 言語の変更を適用
    private void onSelectLanguage()
    {
		if( _scene == null ||
			_languageSettings == null ||
			_languageSettings.isValidIndex( _curLanguageSettingIndex ) == false )
		{
			return;
		}
		
		// Applies the language that the display index points at; changeDispLanguage alone only
		// changes the picture.
		_scene.changeLanguage( _languageSettings[_curLanguageSettingIndex].language );
	}
	
    //! ストーリーカメラ設定
    private void setStoryCameraSetting( Slider slider, int value )
    {
		if( STORY_CAMERA_TEXTS != null &&
			STORY_CAMERA_TEXTS.isValidIndex( value ) )
		{
			_storyCameraText.setLocaleString( STORY_CAMERA_TEXTS[value] );

			if( _storyCameraArrow != null )
			{
				// A higher step plays the right-arrow animation. A lower or equal step, including
				// a first call with step 0, plays the left one.
				if( _prevStoryCameraIndex < value )
				{
					_storyCameraArrow.activeRightAnimation();
				}
				else
				{
					_storyCameraArrow.activeLeftAnimation();
				}
			
				// Hides the left arrow at step 0 and the right arrow at the slider's max.
				_storyCameraArrow.setActiveLeftObject( ( value != 0 ) );
				_storyCameraArrow.setActiveRightObject( ( value != slider.maxValue ) );
			}
		}
		else
		{
			// An out-of-range step leaves the label and arrows as they were and only logs the
			// index and table size.
			Debug.LogWarningFormat( "Invalid Index. index = {0}, count = {1}.",
				value, STORY_CAMERA_TEXTS.isValid() ? STORY_CAMERA_TEXTS.Length : 0 );
		}

		// キャプションの変更（オプションのcsvで連動が飛んじゃうので初期化中はスキップ）
		if( _isInitialized == true &&
			_isSettingToDefault == false )
		{
			this.setStoryCameraSettingCaption( value );
		}

		// Recorded even for invalid steps, so the next direction comparison uses this value.
		_prevStoryCameraIndex = value;
    }
	
    //! ネットワークマッチングの設定に応じたキャプションテキストを表示
    private void setNetworkMatchingSettingCaption( NetworkManager.RandomMatchSettings.TYPE type )
    {
		if( _caption == null )
		{
			return;
		}

		// Byte then int, so the enum's underlying value is used directly as the table index.
		int key = (byte)type;

		if( MATCH_MAKING_CAPTIONS != null &&
			MATCH_MAKING_CAPTIONS.isValidIndex( key ) )
		{
			_caption.setLocaleString( MATCH_MAKING_CAPTIONS[key] );
		}
		else
		{
			Debug.LogWarningFormat( "Invalid Index. index = {0}, count = {1}.",
				key, MATCH_MAKING_CAPTIONS.isValid() ? MATCH_MAKING_CAPTIONS.Length : 0 );
		}
     }

    //! ストーリーカメラの設定に応じたキャプションテキストを表示
    private void setStoryCameraSettingCaption( int index )
    {
		if( _caption == null )
		{
			return;
		}
		
		if( STORY_CAMERA_CAPTIONS != null &&
			STORY_CAMERA_CAPTIONS.isValidIndex( index ) )
		{
			_caption.setLocaleString( STORY_CAMERA_CAPTIONS[index] );
		}
		else
		{
			Debug.LogWarningFormat( "Invalid Index. index = {0}, count = {1}.",
				index, STORY_CAMERA_CAPTIONS.isValid() ? STORY_CAMERA_CAPTIONS.Length : 0 );
		}
     }

    //! 関数簡易設定変更
    public void onChangeEnvEasySetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}
		
		// Once a real preset is picked, the slider's min goes back to 0. Sliding back then cannot
		// reach the -1 "no preset matches" step that ChangeEasySettingByOther may have opened.
		int index = Mathf.RoundToInt( slider.value );
		if( index >= 0 )
		{
			slider.minValue = 0;
		}

		if( _isSettingToDefault == false )
		{
			// カーソル音
			UIUtility.playUISE( "SE_sys_cmn_02" );
			this.playMoveCurosorSE();

			// setEnvEasySetting then writes the preset's detail values through submitEasySetting.
			this.setEnvEasySetting( slider, index );
		}

		// Stored even in a cascade, so the scene matches the slider.
		_scene.envEasySetting = index;
    }

    //! 関数簡易設定選択
    public void onSelectEnvEasySetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}
		
		this.setEnvEasyCaption( Mathf.RoundToInt( slider.value ) );
    }

    //! 関数簡易設定確定
    public void onSubmitEnvEasySetting( Slider slider )
    {
		
    }

    //! 関数解像度設定変更
    public void onChangeEnvResolutionSetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}
		
		// Resolution is not part of any preset, so no preset re-check follows this change.
		int index = Mathf.RoundToInt( slider.value );

		if( _isSettingToDefault == false )
		{
			// カーソル音
			UIUtility.playUISE( "SE_sys_cmn_02" );
			this.playMoveCurosorSE();

			this.setEnvResolutionSetting( slider, index );
		}

		// Stored after setEnvResolutionSetting, which has already called Screen.SetResolution for
		// user changes.
		_scene.envResolutionSetting = index;
    }

    //! 関数解像度設定選択
    public void onSelectEnvResolutionSetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}
		
		this.setEnvResolutionCaption( Mathf.RoundToInt( slider.value ) );
   }

    //! 関数テクスチャ設定変更
    public void onChangeEnvTextureSetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}
		
		// Rounded to the nearest step before it is used as a table index.
		int index = Mathf.RoundToInt( slider.value );

		if( _isSettingToDefault == false )
		{
			// カーソル音
			UIUtility.playUISE( "SE_sys_cmn_02" );
			this.playMoveCurosorSE();

			this.setEnvTextureSetting( slider, index );
		}

		_scene.envTextureSetting = index;
		// Re-derives the preset after the new value is stored. For example, Balance (1,1,2,1) with
		// texture raised to 2 becomes (2,1,2,1), which matches no row, so the preset slider moves
		// to -1.
		ChangeEasySettingByOther();
    }

    //! 関数テクスチャ設定選択
    public void onSelectEnvTextureSetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}
		
		this.setEnvTextureCaption( Mathf.RoundToInt( slider.value ) );
    }

    //! 関数アンチエイリアス設定変更
    public void onChangeEnvAntiAliasSetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}
		
		int index = Mathf.RoundToInt( slider.value );

		if( _isSettingToDefault == false )
		{
			// カーソル音
			UIUtility.playUISE( "SE_sys_cmn_02" );
			this.playMoveCurosorSE();

			this.setEnvAntiAliasSetting( slider, index );
		}

		_scene.envAntiAliasSetting = index;
		// Same preset re-check as for texture, so any detail change keeps the preset slider
		// correct.
		ChangeEasySettingByOther();
    }

    //! 関数アンチエイリアス設定選択
    public void onSelectEnvAntiAliasSetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}
		
		this.setEnvAntiAliasCaption( Mathf.RoundToInt( slider.value ) );
    }

    //! 関数影設定変更
    public void onChangeEnvShadowSetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}
		
		int index = Mathf.RoundToInt( slider.value );

		if( _isSettingToDefault == false )
		{
			// カーソル音
			UIUtility.playUISE( "SE_sys_cmn_02" );
			this.playMoveCurosorSE();

			this.setEnvShadowSetting( slider, index );
		}

		_scene.envShadowSetting = index;
		// Shadow is part of every preset row, so changing it can also change which preset matches.
		ChangeEasySettingByOther();
    }

    //! 関数影設定選択
    public void onSelectEnvShadowSetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}
		
		this.setEnvShadowCaption( Mathf.RoundToInt( slider.value ) );
    }

    //! 関数ライト設定変更
    public void onChangeEnvLightSetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}
		
		int index = Mathf.RoundToInt( slider.value );

		if( _isSettingToDefault == false )
		{
			// カーソル音
			UIUtility.playUISE( "SE_sys_cmn_02" );
			this.playMoveCurosorSE();

			this.setEnvLightSetting( slider, index );
		}

		_scene.envLightSetting = index;
		// Light changes are checked against the presets as well; its column only takes 0 or 1.
		ChangeEasySettingByOther();
    }

    //! 関数ライト設定選択
    public void onSelectEnvLightSetting( Slider slider )
    {
		if( _isInitialized == false ||
			slider == null ||
			_scene == null )
		{
			return;
		}
		
		this.setEnvLightCaption( Mathf.RoundToInt( slider.value ) );
    }

    //! FPS視認変更
    public void onChangeWarningFPS( Toggle toggle )
    {
		if( _isInitialized == false )
		{
			return;
		}
		
		if( toggle == null )
		{
			return;
		}
		
		// Skips the sound both for default resets and for preset cascades.
		if( !_isSettingToDefault && !_disableArrowAnimation)
		{
			this.playSubmitSE();
		}

		bool isOn = toggle.isOn;
		
		// 変更
		_scene.envWarningFPSSetting = isOn;

		// 画像の調整
		_warningFPSToggleImages.set( isOn );
    }

    //! ウインドウ変更
    public void onChangeWindowMode( Toggle toggle )
    {
		if( _isInitialized == false )
		{
			return;
		}
		
		if( toggle == null )
		{
			return;
		}

		if( !_isSettingToDefault && !_disableArrowAnimation )
		{
			this.playSubmitSE();
		}

		// Checked means windowed, so fullscreen is set to the inverse.
		bool isOn = toggle.isOn;
		
		// 画像の調整
		_windowModeToggleImages.set( isOn );

		// ウインドウモードに移行
		Screen.fullScreen = !isOn;

		// Set from Screen.fullScreen as read right after the request, so the cursor shows in
		// fullscreen and hides in windowed mode.
		Cursor.visible = Screen.fullScreen;
	}

    //! 確認ダイアログモードをゲーム終了に変更
    public void setConfirmDialogModeGameExit()
    {
		_confirmDialogMode = CONFIRM_DIALOG_MODE.GAME_EXIT;
    }

    //! 関数簡易設定設定
    private void setEnvEasySetting( Slider slider, int value, bool setCaption = true )
    {
		// -1 means the detail settings match no preset. It shows fixed label and caption IDs,
		// plays no arrow animation and applies no preset. With minValue -1, the left arrow is
		// hidden, because -1 is not greater than the min.
		if( value == -1 )
		{
			_envEasyText.setLocaleString( 754 );
			if( setCaption )
			{
				_caption.setLocaleString( 758 );
			}

			_envEasyArrow.setActiveLeftObject( ( value > slider.minValue ) );
			_envEasyArrow.setActiveRightObject( ( value != slider.maxValue ) );
		}
		else
		{
			// Out-of-range steps leave the label and arrows untouched, but the index is still
			// recorded below.
			if( ENV_EASY_TEXTS.isValidIndex( value ) )
			{
				_envEasyText.setLocaleString( ENV_EASY_TEXTS[value] );

				if( _envEasyArrow != null )
				{
					if( !_disableArrowAnimation )
					{
						if( _prevEnvEasyIndex < value )
						{
							_envEasyArrow.activeRightAnimation();
						}
						else
						{
							_envEasyArrow.activeLeftAnimation();
						}
					}

					// The left arrow is compared with minValue, not 0, so a preset slider whose
					// min is -1 still shows it at step 0.
					_envEasyArrow.setActiveLeftObject( ( value > slider.minValue ) );
					_envEasyArrow.setActiveRightObject( ( value != slider.maxValue ) );
				}
			}

			// The preset is only applied for user changes. Calls from init or from
			// ChangeEasySettingByOther pass through with the flags set and leave the detail
			// settings alone.
			if( _isInitialized && !_isSettingToDefault )
			{
				this.setEnvEasyCaption( value );
				submitEasySetting( value );
			}
		}

		_prevEnvEasyIndex = value;
    }

	/// <summary>
	/// Column indexes into EASY_SETTING_TABLE.
	/// </summary>
	private enum SETTING_TABLE_ENUM {
		TEXTURE,
		ANTI_ALIAS,
		SHADOW,
		LIGHT,
	}

	/// <summary>
	/// Each row is a preset, in the order of the preset slider's steps 0 to 2. Each cell is the
	/// slider step for that detail setting.
	/// </summary>
	private static readonly int[,] EASY_SETTING_TABLE = new int [3, 4]
	{
		{ // 性能重視
			0,	// テクスチャ
			0,	// アンチエイリアス
			0,	// シャドウ
			0	// ライト
		},
		{ // バランス
			1,	// テクスチャ
			1,	// アンチエイリアス
			2,	// シャドウ
			1	// ライト
		},
		{ // 高画質
			2,	// テクスチャ
			2,	// アンチエイリアス
			2,	// シャドウ
			1	// ライト
		}
	};

	/// <summary>
	/// Copies one preset row into the scene and redraws only the sliders whose value differs. The
	/// flags stay raised meanwhile, so each slider handler stores its value without sounds,
	/// captions or a preset re-check. For example, row 1 applied to (0,0,0,0) sets shadow to 2 and
	/// texture, anti-alias and light to 1. An n outside 0 to 2 changes nothing.
	/// </summary>
	private void submitEasySetting( int n )
	{
		if( n >= 0 && n < EASY_SETTING_TABLE.GetLength( 0 ) )
		{
			_isSettingToDefault = true;
			_disableArrowAnimation = true;

			// Shadow is applied first. Order does not change the result, because the re-check is
			// off until all four are written.
			int shadowSetting = EASY_SETTING_TABLE[n, (int)SETTING_TABLE_ENUM.SHADOW];
			int textureSetting = EASY_SETTING_TABLE[n, (int)SETTING_TABLE_ENUM.TEXTURE];
			int anitAliasSetting = EASY_SETTING_TABLE[n, (int)SETTING_TABLE_ENUM.ANTI_ALIAS];
			int lightSetting = EASY_SETTING_TABLE[n, (int)SETTING_TABLE_ENUM.LIGHT];

			if( _scene.envShadowSetting != shadowSetting )
			{
				_scene.envShadowSetting = shadowSetting;
				this.setEnvShadowSlider( _scene.envShadowSetting );
			}

			if( _scene.envTextureSetting != textureSetting )
			{
				_scene.envTextureSetting = textureSetting;
				this.setEnvTextureSlider( _scene.envTextureSetting );
			}

			if( _scene.envAntiAliasSetting != anitAliasSetting )
			{
				_scene.envAntiAliasSetting = anitAliasSetting;
				this.setEnvAntiAliasSlider( _scene.envAntiAliasSetting );
			}

			if( _scene.envLightSetting != lightSetting )
			{
				_scene.envLightSetting = lightSetting;
				this.setEnvLightSlider( _scene.envLightSetting );
			}

			// Lowered only after all four sliders are set, so no partial state triggers a preset
			// re-check.
			_isSettingToDefault = false;
			_disableArrowAnimation = false;
		}
	}

    //! 関数簡易設定表記
    private void setEnvEasyCaption( int index )
    {
		if( _caption == null )
		{
			return;
		}

		// -1 uses its own caption ID; any other index outside the three captions leaves the
		// caption unchanged.
		if( index == -1 )
		{
			_caption.setLocaleString( 758 );
		}
		else if( ENV_EASY_CAPTIONS.isValidIndex( index ) )
		{
			_caption.setLocaleString( ENV_EASY_CAPTIONS[index] );
		}
     }

    //! 関数解像度設定設定
    private void setEnvResolutionSetting( Slider slider, int value )
    {
		if( ENV_RESOLUTION_TEXTS.isValidIndex( value ) )
		{
			_envResolutionText.setLocaleString( ENV_RESOLUTION_TEXTS[value] );

			if( _envResolutionArrow != null )
			{
				// Arrow animation here does not check _disableArrowAnimation, because presets
				// never move this slider.
				if( _prevEnvResolutionIndex < value )
				{
					_envResolutionArrow.activeRightAnimation();
				}
				else
				{
					_envResolutionArrow.activeLeftAnimation();
				}

				_envResolutionArrow.setActiveLeftObject( ( value != 0 ) );
				_envResolutionArrow.setActiveRightObject( ( value != slider.maxValue ) );
			}
		}

		// Skipped during init, so only user changes show the resolution caption.
		if( _isInitialized && !_isSettingToDefault )
		{
			this.setEnvResolutionCaption( value );
		}

		_prevEnvResolutionIndex = value;

		// Applies the chosen pair and keeps the current fullscreen state. For example, index 1
		// gives 1600 by 900. It runs during init too, so the stored resolution is applied when the
		// screen opens.
		int[] ary = ENV_RESOLUTION_VALUE[value];
		int width = ary[0];
		int height = ary[1];

		Screen.SetResolution( width, height, Screen.fullScreen );
    }

    //! 関数解像度設定表記
    private void setEnvResolutionCaption( int index )
    {
		if( _caption == null )
		{
			return;
		}

		if( ENV_RESOLUTION_CAPTIONS.isValidIndex( index ) )
		{
			_caption.setLocaleString( ENV_RESOLUTION_CAPTIONS[index] );
		}
     }

    //! 関数テクスチャ設定設定
    private void setEnvTextureSetting( Slider slider, int value )
    {
		if ( ENV_TEXTURE_TEXTS.isValidIndex( value ) )
		{
			_envTextureText.setLocaleString( ENV_TEXTURE_TEXTS[value] );

			if( _envTextureArrow != null )
			{
				// Preset cascades move this slider without animating its arrows.
				if( !_disableArrowAnimation )
				{
					if( _prevEnvTextureIndex < value )
					{
						_envTextureArrow.activeRightAnimation();
					}
					else
					{
						_envTextureArrow.activeLeftAnimation();
					}
				}

				_envTextureArrow.setActiveLeftObject( ( value != 0 ) );
				_envTextureArrow.setActiveRightObject( ( value != slider.maxValue ) );
			}
		}

		// The caption changes only for direct user changes, so a preset change keeps the preset's
		// caption.
		if( !_disableArrowAnimation && _isInitialized && !_isSettingToDefault )
		{
			this.setEnvTextureCaption( value );
		}

		_prevEnvTextureIndex = value;
    }

    //! 関数テクスチャ設定表記
    private void setEnvTextureCaption( int index )
    {
		if( _caption == null )
		{
			return;
		}

		if( ENV_TEXTURE_CAPTIONS.isValidIndex( index ) )
		{
			_caption.setLocaleString( ENV_TEXTURE_CAPTIONS[index] );
		}
     }

    //! 関数アンチエイリアス設定設定
    private void setEnvAntiAliasSetting( Slider slider, int value )
    {
		if ( ENV_AA_TEXTS.isValidIndex( value ) )
		{
			_envAntiAliasText.setLocaleString( ENV_AA_TEXTS[value] );

			if( _envAntiAliasArrow != null )
			{
				if( !_disableArrowAnimation )
				{
					if( _prevEnvAntiAliasIndex < value )
					{
						_envAntiAliasArrow.activeRightAnimation();
					}
					else
					{
						_envAntiAliasArrow.activeLeftAnimation();
					}
				}

				_envAntiAliasArrow.setActiveLeftObject( ( value != 0 ) );
				_envAntiAliasArrow.setActiveRightObject( ( value != slider.maxValue ) );
			}
		}

		// As with texture, a preset cascade leaves the caption to the preset.
		if( !_disableArrowAnimation && _isInitialized && !_isSettingToDefault )
		{
			this.setEnvAntiAliasCaption( value );
		}

		_prevEnvAntiAliasIndex = value;
    }

    //! 関数アンチエイリアス設定表記
    private void setEnvAntiAliasCaption( int index )
    {
		if( _caption == null )
		{
			return;
		}

		if( ENV_AA_CAPTIONS.isValidIndex( index ) )
		{
			_caption.setLocaleString( ENV_AA_CAPTIONS[index] );
		}
     }

    //! 関数影設定設定
    private void setEnvShadowSetting( Slider slider, int value )
    {
		if ( ENV_SHADOW_TEXTS.isValidIndex( value ) )
		{
			_envShadowText.setLocaleString( ENV_SHADOW_TEXTS[value] );

			if( _envShadowArrow != null )
			{
				if( !_disableArrowAnimation )
				{
					if( _prevEnvShadowIndex < value )
					{
						_envShadowArrow.activeRightAnimation();
					}
					else
					{
						_envShadowArrow.activeLeftAnimation();
					}
				}

				_envShadowArrow.setActiveLeftObject( ( value != 0 ) );
				_envShadowArrow.setActiveRightObject( ( value != slider.maxValue ) );
			}
		}

		// The caption changes only for direct user changes, not during preset cascades or init.
		if( !_disableArrowAnimation && _isInitialized && !_isSettingToDefault )
		{
			this.setEnvShadowCaption( value );
		}

		_prevEnvShadowIndex = value;
    }

    //! 関数影設定表記
    private void setEnvShadowCaption( int index )
    {
		if( _caption == null )
		{
			return;
		}

		if( ENV_SHADOW_CAPTIONS.isValidIndex( index ) )
		{
			_caption.setLocaleString( ENV_SHADOW_CAPTIONS[index] );
		}
     }

    //! 関数ライト設定設定
    private void setEnvLightSetting( Slider slider, int value )
    {
		if ( ENV_LIGHT_TEXTS.isValidIndex( value ) )
		{
			_envLightText.setLocaleString( ENV_LIGHT_TEXTS[value] );

			if( _envLightArrow != null )
			{
				if( !_disableArrowAnimation )
				{
					if( _prevEnvLightIndex < value )
					{
						_envLightArrow.activeRightAnimation();
					}
					else
					{
						_envLightArrow.activeLeftAnimation();
					}
				}

				_envLightArrow.setActiveLeftObject( ( value != 0 ) );
				_envLightArrow.setActiveRightObject( ( value != slider.maxValue ) );
			}
		}

		// The caption changes only for direct user changes, not during preset cascades or init.
		if( !_disableArrowAnimation && _isInitialized && !_isSettingToDefault )
		{
			this.setEnvLightCaption( value );
		}

		_prevEnvLightIndex = value;
    }

    //! 関数ライト設定表記
    private void setEnvLightCaption( int index )
    {
		if( _caption == null )
		{
			return;
		}

		if( ENV_LIGHT_CAPTIONS.isValidIndex( index ) )
		{
			_caption.setLocaleString( ENV_LIGHT_CAPTIONS[index] );
		}
     }

	/// <summary>
	/// Returns the first preset row whose four columns all equal the scene's values, or -1. For
	/// example, (2,2,2,1) gives 2, while (1,1,1,1) gives -1 because Balance has shadow 2.
	/// </summary>
	private int EasySettingIndexByOther()
	{
		for ( int i = 0; i < EASY_SETTING_TABLE.GetLength( 0 ); i++ )
		{
			int shadowSetting = EASY_SETTING_TABLE[i, (int)SETTING_TABLE_ENUM.SHADOW];
			int textureSetting = EASY_SETTING_TABLE[i, (int)SETTING_TABLE_ENUM.TEXTURE];
			int anitAliasSetting = EASY_SETTING_TABLE[i, (int)SETTING_TABLE_ENUM.ANTI_ALIAS];
			int lightSetting = EASY_SETTING_TABLE[i, (int)SETTING_TABLE_ENUM.LIGHT];

			if (_scene.envShadowSetting == shadowSetting &&
				_scene.envTextureSetting == textureSetting &&
				_scene.envAntiAliasSetting == anitAliasSetting &&
				_scene.envLightSetting == lightSetting)
			{
				return i;
			}
		}

		return -1;
	}

	private void ChangeEasySettingByOther(bool force = false)
	{
		// Skipped while flags are raised, so it never runs halfway through submitEasySetting or a
		// default reset.
		if ( !_isSettingToDefault )
		{
			Slider easySettingSlider = _envSettingsMenus.easySettingSlider;
			int index = EasySettingIndexByOther();

			// Without force, the slider is redrawn only when the matching preset differs from the
			// stored one.
			if (force || _scene.envEasySetting != index)
			{
				_isSettingToDefault = true;
				_disableArrowAnimation = true;

				if (index == -1)
				{
					// minValue is set before value, because a Slider clamps its value to its
					// range; otherwise -1 would be clamped up to 0.
					easySettingSlider.minValue = -1;
					this.setEnvEasySetting(easySettingSlider, -1, false);
				}
				else
				{
					easySettingSlider.minValue = 0;
					this.setEnvEasySetting(easySettingSlider, index, false);
				}
				// Assigning the value fires onChangeEnvEasySetting with the flags still raised, so
				// it only stores the index and, for index 0 or above, keeps minValue at 0.
				easySettingSlider.value = index;
				_scene.envEasySetting = index;

				_isSettingToDefault = false;
				_disableArrowAnimation = false;
			}
		}
	}

	void Update()
	{
		// The window-mode toggle shows the inverse of fullscreen, matching onChangeWindowMode.
		bool b = !Screen.fullScreen;
		if ( _envSettingsMenus.windowModeToggle.isOn != b )
		{
			// With the wait reset to 1, the first frame of disagreement counts down to 0 and the
			// second to -1, and only then is the toggle resynced. A state that settles within one
			// frame is therefore left alone. Setting isOn fires onChangeWindowMode, which requests
			// the fullscreen state that already holds.
			if ( 0 > --_changeWindowModeWait )
			{
				_envSettingsMenus.windowModeToggle.isOn = b;
			}
		}
		else
		{
			// Any frame where the toggle and the screen agree resets the wait to one frame.
			_changeWindowModeWait = 1;
		}
	}

    //! 関数簡易設定スライダーを設定
    private void setEnvEasySettingSlider( int value )
    {
		Slider slider = _envSettingsMenus.easySettingSlider;
		if( slider == null )
		{
			return;
		}

		// Sets the step and then draws the label, arrows and caption through setEnvEasySetting.
		slider.value = value;
		this.setEnvEasySetting( slider, value );
    }

    //! 関数解像度スライダーを設定
    private void setEnvResolutionSlider( int value )
    {
		Slider slider = _envSettingsMenus.resolutionSlider;
		if( slider == null )
		{
			return;
		}

		// Assigning the value may also fire onChangeEnvResolutionSetting, and the direct call then
		// applies the resolution.
		slider.value = value;
		this.setEnvResolutionSetting( slider, value );
    }

    //! 関数テクスチャスライダーを設定
    private void setEnvTextureSlider( int value )
    {
		Slider slider = _envSettingsMenus.textureSlider;
		if( slider == null )
		{
			return;
		}

		// The slider setters assign the value and then call the matching setting method directly.
		// The label and arrows are then drawn even when the handler skips them during init or a
		// cascade.
		slider.value = value;
		this.setEnvTextureSetting( slider, value );
    }

    //! 関数アンチエイリアススライダーを設定
    private void setEnvAntiAliasSlider( int value )
    {
		Slider slider = _envSettingsMenus.antiAliasSlider;
		if( slider == null )
		{
			return;
		}

		slider.value = value;
		this.setEnvAntiAliasSetting( slider, value );
    }

    //! 関数影スライダーを設定
    private void setEnvShadowSlider( int value )
    {
		Slider slider = _envSettingsMenus.shadowSlider;
		if( slider == null )
		{
			return;
		}

		slider.value = value;
		this.setEnvShadowSetting( slider, value );
    }

    //! 関数ライトスライダーを設定
    private void setEnvLightSlider( int value )
    {
		Slider slider = _envSettingsMenus.lightSlider;
		if( slider == null )
		{
			return;
		}

		slider.value = value;
		// Draws the light label and arrows directly, like the other slider setters.
		this.setEnvLightSetting( slider, value );
    }
	
	// 関数 Steam 環境設定反映
	private void ApplySteamEnvironmentSetting()
	{
		var saveDataManager = SaveDataManager.getInstance();
		// Copies the saved anti-alias level and texture limit into Unity's QualitySettings. A
		// higher masterTextureLimit makes Unity skip that many top mipmap levels of each texture.
		QualitySettings.antiAliasing = saveDataManager.systemData.getSteamAntiAliasing();
		int limit = saveDataManager.systemData.getSteamSettingAt( (int)SaveDataManager.SystemDataManager.STEAM_SETTING.TEXTURE );
		QualitySettings.masterTextureLimit = limit;
	}
}
