using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The option screen's set-up, which its scene holds: the menu buttons and the dialogs that they
/// open, each control's change and caption, the languages to choose from and the confirmation
/// dialog.
/// </summary>
public partial class OptionUI
{
	//---------------------------------------------------------
	/// <summary>
	/// Settings, language, environment, copyright and game exit, top to bottom, settings selected
	/// first; cancel on them leaves the screen. Each opens its dialog, whose first control is
	/// selected and whose cancel closes it. The sliders get their steps before init sets them.
	/// </summary>
	private void Awake()
	{
		// The confirmation: yes submits its mode, no (or cancel) drops it and goes back.
		GameObject confirmFrom = null;
		Dialog confirm = dialog( "ConfirmationDialog", _confirmationDialogText );
		UnityAction back = () => {
			onCancelConfirmationDialog();
			confirm.close();
			EventSystem.current.SetSelectedGameObject( confirmFrom );
		};
		SceneLayout.yesNo( confirm, onSubmitConfirmationDialog, back );

		// Sound, vibration, camera and matching.
		SettingsMenus m = _settingsMenus;
		Button def = SceneLayout.button( transform, "DefaultSetting", onPushDefaultSetting );
		SceneLayout.on( def.gameObject, EventTriggerType.Select, () => setCaptionText( "OPTION_CAPTION_DEFAULT" ) );
		Dialog settings = dialog( "SettingsDialog", m.bgmSlider, m.seSlider, m.voiceSlider, m.vibrationToggle, m.fixBattleCameraToggle, _matchWithAnyoneToggle, m.networkRandomMatchingType, m.storyCameraType, def );
		Button settingsButton = menu( _optionMenus.settingMenu, _optionMenuTitles.settings, "OPTION_CAPTION_AUDIO", () => openDialog( settings ) );
		closeOn( settings, settingsButton,
			slider( m.bgmSlider, -1, onChangeBgmVolume, s => setCaptionText( "OPTION_CAPTION_BGM" ) ),
			slider( m.seSlider, -1, onChangeSeVolume, s => setCaptionText( "OPTION_CAPTION_SFX" ) ),
			slider( m.voiceSlider, -1, onChangeVoiceVolume, s => setCaptionText( "OPTION_CAPTION_VOICE" ) ),
			toggle( m.vibrationToggle, onChangeVibration, "OPTION_CAPTION_VIBRATION" ),
			toggle( m.fixBattleCameraToggle, onChangeFixMultiBattleCamera, "OPTION_CAPTION_LOCK_CAMERA" ),
			toggle( _matchWithAnyoneToggle, onChangeMatchWithAnyone, "OPTION_CAPTION_NETWORK_SETTINGS" ),
			slider( m.networkRandomMatchingType, MATCH_MAKING_CAPTIONS.Length - 1, onChangeNetworkRandomMatchingSetting, onSelectNetworkMatchingSetting ),
			slider( m.storyCameraType, STORY_CAMERA_TEXTS.Length - 1, onChangeStoryCameraSetting, onSelectStoryCameraSetting ),
			def );

		// The languages that the game has texts for; left and right step the one shown, submit
		// asks to change to it.
		if( _languageSettings == null || _languageSettings.Length == 0 ) {
			_languageSettings = System.Array.ConvertAll( (LocaleManager.LANGUAGE[])System.Enum.GetValues( typeof(LocaleManager.LANGUAGE) ),
				l => new LanguageSetting { language = l, sprite = new Sprite { name = LocaleManager.toLanguageCode( l ) } } );
		}
		GameObject langGo = new GameObject( "LanguageButton", typeof(RectTransform) );
		Button lang = SceneLayout.button( langGo, () => {
			setConfirmDialogModeChangeLanguage();
			setConfirmationDialogText( "OPTION_DIALOG_SET_LANGUAGE" );
			confirmFrom = langGo;
			confirm.open();
		} );
		SceneLayout.link( langGo.AddComponent<OptionLanguageButton>(), "_optionUi", this );
		SceneLayout.on( langGo, EventTriggerType.Select, () => setCaptionText( "OPTION_CAPTION_SET_LANGUAGE" ) );
		if( _languageImage != null ) {
			_languageImage.transform.SetParent( langGo.transform, false );
		}
		Dialog language = dialog( "LanguageDialog", lang );
		Button languageButton = menu( _optionMenus.languageMenu, _optionMenuTitles.language, "OPTION_CAPTION_LANGUAGE", () => openDialog( language ) );
		closeOn( language, languageButton, lang );

		// Graphics and window.
		EnvSettingsMenus e = _envSettingsMenus;
		Dialog env = dialog( "EnvironmentDialog", e.easySettingSlider, e.resolutionSlider, e.textureSlider, e.antiAliasSlider, e.shadowSlider, e.lightSlider, e.warningFPSToggle, e.windowModeToggle );
		Button envButton = menu( _optionMenus.environmentSettingMenu, _optionMenuTitles.environment, "OPTION_CAPTION_ENVIRONMENT", () => openDialog( env ) );
		closeOn( env, envButton,
			slider( e.easySettingSlider, ENV_EASY_CAPTIONS.Length - 1, onChangeEnvEasySetting, onSelectEnvEasySetting ),
			slider( e.resolutionSlider, ENV_RESOLUTION_VALUE.Length - 1, onChangeEnvResolutionSetting, onSelectEnvResolutionSetting ),
			slider( e.textureSlider, ENV_TEXTURE_TEXTS.Length - 1, onChangeEnvTextureSetting, onSelectEnvTextureSetting ),
			slider( e.antiAliasSlider, ENV_AA_TEXTS.Length - 1, onChangeEnvAntiAliasSetting, onSelectEnvAntiAliasSetting ),
			slider( e.shadowSlider, ENV_SHADOW_TEXTS.Length - 1, onChangeEnvShadowSetting, onSelectEnvShadowSetting ),
			slider( e.lightSlider, ENV_LIGHT_TEXTS.Length - 1, onChangeEnvLightSetting, onSelectEnvLightSetting ),
			toggle( e.warningFPSToggle, onChangeWarningFPS, "OPTION_CAPTION_ENV_FPS_WARNING" ),
			toggle( e.windowModeToggle, onChangeWindowMode, "OPTION_CAPTION_ENV_WINDOW_MODE" ) );

		// The copyright text, scrolled by up and down.
		Dialog copyRight = dialog( "CopyRightDialog", _copyRightScroll );
		Button copyRightButton = menu( _optionMenus.copyRight, _optionMenuTitles.copyRight, "OPTION_CAPTION_COPYRIGHT", () => openDialog( copyRight ) );
		GameObject scroll = _copyRightScroll.gameObject;
		SceneLayout.link( scroll.AddComponent<OptionMoveEventScroll>(), "_scrollRect", _copyRightScroll );
		SceneLayout.on( scroll, EventTriggerType.Cancel, () => {
			closeDialog( copyRight );
			EventSystem.current.SetSelectedGameObject( copyRightButton.gameObject );
		} );
		copyRight.setSelectObjects( scroll );

		Button exit = null;
		exit = menu( _optionMenus.gameExitMenu, null, "OPTION_CAPTION_GAME_EXIT", () => {
			setConfirmDialogModeGameExit();
			setConfirmationDialogText( "OPTION_DIALOG_GAME_EXIT" );
			confirmFrom = exit.gameObject;
			openDialog( confirm );
		} );

		SceneLayout.column( settingsButton, languageButton, envButton, copyRightButton, exit );
		EventSystem.current.SetSelectedGameObject( settingsButton.gameObject );
	}

	/// <summary>
	/// A closed dialog under the screen, holding the controls given.
	/// </summary>
	private Dialog dialog( string name, params Component[] items )
	{
		GameObject go = new GameObject( name, typeof(RectTransform) );
		go.transform.SetParent( transform, false );
		go.SetActive( false );
		foreach( Component c in items ) {
			if( c != null ) {
				c.transform.SetParent( go.transform, false );
			}
		}
		return go.AddComponent<Dialog>();
	}

	/// <summary>
	/// The button of a menu item: shows its caption when selected, opens with its title when
	/// submitted, leaves the screen on cancel.
	/// </summary>
	private Button menu( GameObject item, GameObject title, string caption, UnityAction open )
	{
		Button b = SceneLayout.button( item.transform, "Button", () => {
			activateObject( title );
			open();
		} );
		SceneLayout.on( b.gameObject, EventTriggerType.Select, () => setCaptionText( caption ) );
		SceneLayout.on( b.gameObject, EventTriggerType.Cancel, movePreviousScene );
		return b;
	}

	/// <summary>
	/// Links a dialog's controls top to bottom, the first selected when it opens; cancel on them
	/// closes it and selects its menu button again.
	/// </summary>
	private void closeOn( Dialog d, Button from, params Selectable[] items )
	{
		SceneLayout.column( items );
		d.setSelectObjects( items[0].gameObject );
		foreach( Selectable s in items ) {
			SceneLayout.on( s.gameObject, EventTriggerType.Cancel, () => {
				closeDialog( d );
				EventSystem.current.SetSelectedGameObject( from.gameObject );
			} );
		}
	}

	/// <summary>
	/// A slider running change when its value changes and select when it is selected; with
	/// max 0 or more it takes the whole steps 0 to max.
	/// </summary>
	private static Slider slider( Slider s, int max, UnityAction<Slider> change, UnityAction<Slider> select )
	{
		if( max >= 0 ) {
			s.wholeNumbers = true;
			s.minValue = 0;
			s.maxValue = max;
		}
		s.onValueChanged.AddListener( _ => change( s ) );
		SceneLayout.on( s.gameObject, EventTriggerType.Select, () => select( s ) );
		return s;
	}

	/// <summary>
	/// A toggle running change when it flips and showing caption when it is selected.
	/// </summary>
	private Toggle toggle( Toggle t, UnityAction<Toggle> change, string caption )
	{
		t.onValueChanged.AddListener( _ => change( t ) );
		SceneLayout.on( t.gameObject, EventTriggerType.Select, () => setCaptionText( caption ) );
		return t;
	}
}
