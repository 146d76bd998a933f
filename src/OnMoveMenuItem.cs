/*
 * Menu item that handles Unity EventSystem move events itself. When a move arrives, OnMove looks
 * up the target for that direction in the serialized Navigation and passes the item, the target
 * and the direction to a single listener, which decides what happens; this class never changes the
 * selection. It also keeps a fixed-size component buffer, filled by index through GetComponent and
 * read back by index, so listeners avoid repeated lookups.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 移動可能なメニューアイテム.
/// </summary>
public class OnMoveMenuItem : MonoBehaviour, IMoveHandler
{
	#region 定義
	//=========================================================================
	// 定義
	//=========================================================================

	/// <summary>
	/// 移動候補の定義.
	/// </summary>
	[System.Serializable]
	public struct Navigation
	{
		public GameObject selectOnUp; // 上方向の候補オブジェクト.
		public GameObject selectOnDown; // 下方向の候補オブジェクト.
		public GameObject selectOnLeft; // 左方向の候補オブジェクト.
		public GameObject selectOnRight; // 右方向の候補オブジェクト.

		/// <summary>
		/// 選択オブジェクトの取得.
		/// </summary>
		/// <param name="moveDir">移動方向.</param>
		/// <returns>選択オブジェクト.</returns>
		public GameObject getSelectObject(MoveDirection moveDir)
		{
			switch (moveDir)
			{
				case MoveDirection.Left:
					{
						return this.selectOnLeft;
					}
				case MoveDirection.Up:
					{
						return this.selectOnUp;
					}
				case MoveDirection.Right:
					{
						return this.selectOnRight;
					}
				case MoveDirection.Down:
					{
						return this.selectOnDown;
					}
			}

			// MoveDirection.None, or any unlisted value, gives null.
			return null;
		}

	}

	public interface IOnMoveListener
	{
		/// <summary>
		/// 移動の際に呼ばれるコールバック.
		/// </summary>
		/// <param name="current">現在のオブジェクト.</param>
		/// <param name="next">移動候補のオブジェクト.</param>
		/// <param name="moveDir">移動方向.</param>
		void onMoveCallBack(OnMoveMenuItem current, GameObject next, MoveDirection moveDir);
	}
	#endregion 定義

	#region フィールド変数
	//=========================================================================
	// フィールド変数
	//=========================================================================

	[SerializeField] private Navigation _navigation; // 次の候補.
	/// <summary>
	/// Only one listener is kept; a later init call replaces the earlier one.
	/// </summary>
	private IOnMoveListener _onMoveListener = null;  // 移動リスナー.

	/// <summary>
	/// Stays null until init is given a non-zero size; while it is null, adding stores nothing and
	/// reading returns null.
	/// </summary>
	private Component[] _components = null;          // コンポーネント群.

	#endregion フィールド変数

	#region プロパティ
	//=========================================================================
	// プロパティ
	//=========================================================================

	public Navigation navigation { get { return this._navigation; } }

	#endregion プロパティ

	#region 関数

	//=========================================================================
	// 関数
	//=========================================================================

	/// <summary>
	/// 初期化.
	/// </summary>
	/// <param name="onMoveListener">Moveリスナー.</param>
	/// <param name="componentBuffSize">コンポーネントのバッファのサイズ</param>
	public void init(IOnMoveListener onMoveListener, int componentBuffSize = 0)
	{
		this._onMoveListener = onMoveListener;

		if (componentBuffSize != 0)
		{
			// Each init with a size allocates a fresh buffer and discards any components stored
			// before.
			this._components = new Component[componentBuffSize];
		}
	}

	/// <summary>
	/// 移動方向の取得.
	/// </summary>
	/// <param name="eventData">要求データ.</param>
	public void OnMove(AxisEventData eventData)
	{
		// Without a listener, move events are dropped.
		if (this._onMoveListener == null) { return; }

		MoveDirection moveDir = eventData.moveDir;
		GameObject select = this._navigation.getSelectObject(moveDir);

		// select is null when no neighbour is set in that direction, so listeners must handle
		// null.
		this._onMoveListener.onMoveCallBack(this, select, moveDir);
	}

	/// <summary>
	/// コンポーネントを登録.
	/// </summary>
	/// <param name="index">登録場所.</param>
	public void addComponentToBuffer<Type>(int index) where Type : Component
	{
		if (this._components == null || !this._components.isValidIndex(index)) { return; }

		// Stores whatever GetComponent returns, which is null when the GameObject has no such
		// component.
		this._components[index] = GetComponent<Type>();
	}

	/// <summary>
	/// コンポーネントを取得.
	/// </summary>
	/// <param name="index">取得場所.</param>
	/// <returns></returns>
	public Type getComponentFromBuffer<Type>(int index) where Type : Component
	{
		if (this._components == null || !this._components.isValidIndex(index)) { return null; }

		// The as cast gives null when the slot holds a different component type from the one asked
		// for.
		return this._components[index] as Type;
	}

	#endregion 関数
}
