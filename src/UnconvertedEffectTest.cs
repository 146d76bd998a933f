/**
@file	UnconvertedEffectTest.cs
@date	2016/10/11
@brief	エフェクトの表示テスト
*/
//---------------------------------------------------------------------------

using UnityEngine;

using System.Collections.Generic;		// リスト.
using static GUILayoutUtils;

//---------------------------------------------------------------------------
/**
 * @brief エフェクトの表示テスト
 */
public partial class UnconvertedEffectTest : MonoBehaviour
{
	[SerializeField]
	private GameObject	_effectRoot;			///< 3Dモデルを保持しているオブジェクト

	private ToggleList<Effect> _effects = new ToggleList<Effect>();	///< エフェクト管理リスト

	/// <summary>
	/// 最初のフレーム更新の前に読込.
	/// </summary>
	private void Start ()
	{
		if(_effectRoot == null)
		{
			return;
		}
		// Each effect under the root is a toggle: on plays it (again whenever it has ended), off
		// stops it.
		Effect[] effects = _effectRoot.GetComponentsInChildren<Effect>(true);
		_effects.init(effects, (i, effect) => effect.name, (i, effect) => effect.play(), (i, effect) => effect.stop(),
					  (i, effect, isOn) => { if(isOn && !effect.isPlaying()) { effect.play(); } });
	}
	
	/// <summary>
	/// フレーム更新.
	/// </summary>
	private void Update ()
	{
		if(_effects == null)
		{
			return;
		}

		// Toggle list drives per-frame updating of the effects it holds.
		_effects.update();
	}

	/// <summary>
	/// OnGUI.
	/// </summary>
	void OnGUI()
	{
		if(_effects == null)
		{
			return;
		}

		GUILayout.BeginHorizontal("box");
		// List is drawn in a column one eighth of the screen wide and full screen high.
		_effects.onGUI(new GUILayoutOption[]
					   {
						GUILayout.Width(Screen.width * 0.125f),
						GUILayout.Height(Screen.height),
					   },
					   null
		);
		GUILayout.EndHorizontal();
	}
}
