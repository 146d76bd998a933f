using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

using RuleID = RuleDef.RULE_TYPE;
using RULE_FLAG = MoveSceneParam.RuleParam.RULE_FLAG;

public partial class RuleSettingPanelTest : IRuleSelect
{
	//---------------------------------------------------------
	/// <summary>
	/// The rules of the local battle's rule panel.
	/// </summary>
	private static readonly RuleID[] RULES =
	{
		RuleID.SET_COUNT, RuleID.TIME, RuleID.START_POINT, RuleID.REVENGE_CART,
		RuleID.PRESSURE_BLOCK, RuleID.SKULL, RuleID.SKILL, RuleID.PLAYER_MAX,
	};

	private RuleButton[] _ruleButtons = null;
	private string _caption = string.Empty;

	//---------------------------------------------------------
	/// <summary>
	/// 開始: the rule texts are read, as the other test scenes read their data, then a rule
	/// button is made for each rule, starting from the current scene parameters.
	/// </summary>
	protected override void mainStart()
	{
		StartCoroutine(init());
	}

	private IEnumerator init()
	{
		ResourceManager resMgr = ResourceManager.getInstance();
		resMgr.init(Application.streamingAssetsPath + "/InAppAssets/", new string[]{ LocaleManager.getLanguageCode() });
		resMgr.loadManifest("InAppAssets");
		while(!resMgr.isLoadedManifest())
		{
			yield return null;
		}
		IEnumerator itr = SingletonBase<LocaleManager>.getInstance().init();
		while(itr.MoveNext())
		{
			yield return itr.Current;
		}

		RuleButton[] ruleButtons = new RuleButton[RULES.Length];
		for(int i = 0; i < RULES.Length; i++)
		{
			GameObject go = new GameObject(RULES[i].ToString());
			go.transform.SetParent(transform);
			ruleButtons[i] = go.AddComponent<RuleButton>();
			ruleButtons[i].setRuleType(RULES[i]);
			ruleButtons[i].init(this);
		}
		_ruleButtons = ruleButtons;
	}

	/// <summary>
	/// ルール設定パネル: a rule's button selects it (left and right then change its value),
	/// Apply writes the rules to the scene parameters as the rule panel does on close.
	/// </summary>
	private void OnGUI()
	{
		if(_ruleButtons == null)
		{
			return;
		}
		GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
		for(int i = 0; i < _ruleButtons.Length; i++)
		{
			RuleButton ruleButton = _ruleButtons[i];
			if(GUILayout.Button(RULES[i].ToString()) && EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(ruleButton.gameObject);
				ruleButton.OnSelect();
			}
			GUILayout.Label((selected == ruleButton.gameObject ? "> " : "  ") + ruleButton.getData<object>());
		}
		GUILayout.Label("caption : " + _caption);
		if(GUILayout.Button("Apply"))
		{
			apply();
		}
		MoveSceneParam.RuleParam ruleParam = SingletonBaseWithGameObject<GameSceneManager>.getInstance().param.ruleParam;
		GUILayout.Label("set " + ruleParam.getSetCount() + " / time " + ruleParam.getTimeLimit());
		foreach(RULE_FLAG flag in System.Enum.GetValues(typeof(RULE_FLAG)))
		{
			GUILayout.Label(flag + " : " + ruleParam.getRuleFlag(flag));
		}
	}

	/// <summary>
	/// Writes each rule's value to the scene parameters.
	/// </summary>
	private void apply()
	{
		GameSceneManager gameSceneManager = SingletonBaseWithGameObject<GameSceneManager>.getInstance();
		gameSceneManager.param.ruleParam.setSetCount(_ruleButtons[0].getData<int>());
		gameSceneManager.param.ruleParam.setTimeLimit(_ruleButtons[1].getData<int>());
		gameSceneManager.param.ruleParam.setRuleFlag(RULE_FLAG.USE_DEFAULT_START_POINT, _ruleButtons[2].getData<bool>());
		gameSceneManager.param.ruleParam.setRuleFlag(RULE_FLAG.REVENGE_CART, _ruleButtons[3].getData<bool>());
		gameSceneManager.param.ruleParam.setRuleFlag(RULE_FLAG.USE_PRESSURE_BLOCK, _ruleButtons[4].getData<bool>());
		gameSceneManager.param.ruleParam.setRuleFlag(RULE_FLAG.SKULL_ENABLE, _ruleButtons[5].getData<bool>());
		gameSceneManager.param.ruleParam.setRuleFlag(RULE_FLAG.USE_SKILL, _ruleButtons[6].getData<bool>());
		gameSceneManager.param.multiplayParam.maxPlayer = _ruleButtons[7].getData<int>();
	}

	//---------------------------------------------------------
	// IRuleSelect
	//---------------------------------------------------------
	public void startArrowAnimation(MoveDirection moveDirection)
	{
	}

	public void setCaption(string showString)
	{
		_caption = showString;
	}

	public void onSelectCallback(RuleButton ruleButton)
	{
	}
}
