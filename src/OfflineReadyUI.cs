/*
 * Offline match setup screen that forwards submit and cancel events to its scene and opens and
 * closes its rule, stage and character panels. Each panel is optional, and a missing one makes the
 * matching call do nothing. _currentPanel holds the last panel shown, and each newly shown panel
 * receives it in show(). The character panel takes its player count from the shared maxPlayer
 * value, which the rule panel writes when it closes, so the rule step has to close before
 * showCharacterSelect runs.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class OfflineReadyUI : AbstractUIBase
{
	[SerializeField]
	private OfflineReadyScene _scene;
	[SerializeField]
	private LocaleString _caption;
	[SerializeField]
	private Dialog _controllerDialog;
	[SerializeField]
	private OfflineRuleSelectPanel _rulePanel;
	[SerializeField]
	private MapSelectPanel _stagePanel;
	[SerializeField]
	private OfflineCharacterSelectPanel _characterPanel;
	[SerializeField]
	private Animator _stageThumbnailAnimator;
	[SerializeField]
	private Animator _stageNamesAnimator;
	/// <summary>
	/// Last panel passed to show(); null until the first panel opens, and each show call below
	/// replaces it with the panel it just opened.
	/// </summary>
	private PanelButtonSelector _currentPanel;

	/// <summary>
	/// Button handlers forward to the scene and are ignored when no scene is assigned.
	/// </summary>
	public void onSubmitRuleSelect()
	{
		if (_scene == null)
		{
			return;
		}
		_scene.onSubmitRuleSelect();
	}

	public void onCancelRuleSelect()
	{
		if (_scene == null)
		{
			return;
		}
		_scene.onCancelRuleSelect();
	}

	public void onSubmitStageSelect()
	{
		if (_scene == null)
		{
			return;
		}
		_scene.onSubmitStageSelect();
	}

	public void onCancelStageSelect()
	{
		if (_scene == null)
		{
			return;
		}
		_scene.onCancelStageSelect();
	}

	public void init()
	{
		if (_rulePanel != null)
		{
			_rulePanel.init();
		}
		if (_stagePanel != null)
		{
			_stagePanel.init();
			// Cancelling inside the stage panel goes through this class, so it reaches the scene
			// the same way a cancel button press does.
			_stagePanel.onCancel = onCancelStageSelect;
		}
		if (_characterPanel != null)
		{
			_characterPanel.init();
		}
		if (_caption != null)
		{
			// Starts with an empty caption until setCaption provides text.
			_caption.setStringDirectly(string.Empty);
		}
	}

	public void showRulePanel()
	{
		if (_rulePanel != null)
		{
			// The previous panel is passed in before _currentPanel is overwritten, so show sees
			// where navigation came from.
			_rulePanel.show(_currentPanel);
			_currentPanel = _rulePanel;
		}
	}

	public void closeRulePanel()
	{
		if (_rulePanel != null)
		{
			_rulePanel.close();
		}
	}

	public void showStageSelect()
	{
		if (_stagePanel != null)
		{
			_stagePanel.show(_currentPanel);
			_currentPanel = _stagePanel;
		}
		// The thumbnail and name animators are switched on even when no stage panel is assigned.
		UIUtility.setActive(_stageThumbnailAnimator, true);
		UIUtility.setActive(_stageNamesAnimator, true);
	}

	public void closeStageSelect(bool isCharacterPanel)
	{
		if (_stagePanel != null)
		{
			_stagePanel.close();
		}
		// When the character panel follows, the stage thumbnail stays visible and only the stage
		// names are hidden.
		if (!isCharacterPanel)
		{
			UIUtility.setActive(_stageThumbnailAnimator, false);
		}
		UIUtility.setActive(_stageNamesAnimator, false);
	}

	public void showCharacterSelect()
	{
		if (_characterPanel != null)
		{
			GameSceneManager instance = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
			// maxPlayer is the value OfflineRuleSelectPanel.close stored, so the count reflects
			// the rule chosen earlier.
			_characterPanel.setPlayerCount(instance.param.multiplayParam.maxPlayer);
			_characterPanel.reset();
			_characterPanel.show(_currentPanel);
			_currentPanel = _characterPanel;
			// Looks up the scene object by its name and hides it only if it is found.
			GameObject gameObject = GameObject.Find("BattleSetting");
			if ((bool)gameObject)
			{
				gameObject.SetActive(false);
			}
		}
	}

	public void closeCharacterSelect()
	{
		if (_characterPanel != null)
		{
			_characterPanel.close();
		}
	}

	public void setStageInfos()
	{
		if (!(_stagePanel == null))
		{
			_stagePanel.setStageInfo();
		}
	}

	public void setPlayerInfos()
	{
		if (_characterPanel != null)
		{
			_characterPanel.setPlayerInfo();
		}
	}

	public void setCaption(string showString)
	{
		if (!(_caption == null))
		{
			_caption.setStringDirectly(showString);
		}
	}

	public void onMoveScene()
	{
		if (_characterPanel != null)
		{
			_characterPanel.onMoveScene();
		}
	}

	public void openControllerDialog()
	{
		if (_controllerDialog == null)
		{
			return;
		}
		// Opens the controller dialog with argument 0.
		_controllerDialog.open(0);
	}

	public bool isOpenIdleControllerDialog()
	{
		if (_controllerDialog == null)
		{
			return false;
		}
		return _controllerDialog.isOpenIdle;
	}

	public void closeControllerDialog()
	{
		if (_controllerDialog == null)
		{
			return;
		}
		_controllerDialog.close();
	}

	public bool isPlayingVoices()
	{
		if (_characterPanel == null)
		{
			return false;
		}
		return _characterPanel.isPlayingVoices();
	}

	public void voiceFadeOut()
	{
		if (_characterPanel == null)
		{
			return;
		}
		_characterPanel.voiceFadeOut();
	}

	public bool isTransitionRulePanel()
	{
		if (_rulePanel == null || _rulePanel.animator == null)
		{
			return false;
		}
		// Checks animator layer 0 only; returns false when the panel or its animator is missing.
		return _rulePanel.animator.IsInTransition(0);
	}

	public bool isTransitionControllerDialog()
	{
		if (_controllerDialog == null)
		{
			return false;
		}
		return _controllerDialog.isOpen;
	}
}
