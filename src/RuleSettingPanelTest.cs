/**
@file	RuleSettingPanelTest.cs
@date	2018/03/14
@brief	RuleSettingPanelのテスト
*/
//---------------------------------------------------------------------------

using UnityEngine;

using static GUILayoutUtils;

//---------------------------------------------------------------------------
/**
@brief	RuleSettingPanelのテスト
*/
public class RuleSettingPanelTest : SceneBase
{
}
