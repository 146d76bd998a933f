/*
 * Listens to a set of menu items and, on each of their move events, plays the arrow animation for
 * that direction; it neither changes the selection nor animates the items.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 移動時に矢印アニメーションを再生.
/// </summary>
public class OnMovePlayArrowAnimation : MonoBehaviour, OnMoveMenuItem.IOnMoveListener
{
	//=========================================================================
	// フィールド変数
	//=========================================================================

	[SerializeField] private OnMoveMenuItem[]	_senders; // 送信元配列.
	[SerializeField] private ArrowAnimators		_arrows; // 矢印群.

	//=========================================================================
	// 関数
	//=========================================================================

	/// <summary>
	/// 移動の際に呼ばれるコールバック.
	/// </summary>
	/// <param name="current">現在のオブジェクト.</param>
	/// <param name="next">移動候補のオブジェクト.</param>
	/// <param name="moveDir">移動方向.</param>
	public void onMoveCallBack(OnMoveMenuItem current, GameObject next, MoveDirection moveDir)
	{
		if (this._arrows == null) { return; }

		this._arrows.activeArrowAnimation(moveDir);
	}

	void Start ()
	{
		if (this._senders == null) { return; }

		for (int i = 0; i < this._senders.Length; ++i)
		{
			OnMoveMenuItem item = this._senders[i];
			if (item == null) { continue; }

			// Registers without a component buffer. Each item keeps one listener, so an item also
			// set up elsewhere answers only to whichever init ran last.
			item.init(this);
		}
	}
}
