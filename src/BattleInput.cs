/*
 * Samples one input slot: createInputData reads the listed button events from InputAdapter into a
 * bit set and snaps the stick direction to the nearest axis when it is close enough. update
 * forwards the sample to the listener given in init, and does nothing until init has run.
 */
using System;
using UnityEngine;

/// <summary>
/// 各プレイヤーの入力を取得するクラス.
/// </summary>
public partial class BattleInput
{
	/// <summary>
	/// インプットデータ.
	/// </summary>
	public struct InputData
	{
		/// <summary>
		/// Neutral sample with zero direction and no button bits.
		/// </summary>
		public static readonly InputData INVAID_DATA = new InputData()
		{
			hv = Vector2.zero,
			ev = new Bit16(0),
		};

		/// <summary>
		/// 方向軸.
		/// </summary>
		public Vector2 hv;
		public Bit16 ev;

		/// <summary>
		/// Buttons are OR'd so a press seen in either sample survives; the direction is taken from
		/// the latest sample only.
		/// </summary>
		public static InputData merge(InputData buffer, InputData latest)
		{
			return new InputData()
			{
				hv = latest.hv,
				ev = new Bit16((ushort)(buffer.ev.bits | latest.ev.bits))
			};
		}

		public void reset()
		{
			// Assigning to this overwrites every field with the neutral sample.
			this = INVAID_DATA;
		}
	}

	public interface IInputListener
	{
		void onInput(int inputIndex, InputData inData);
	}

	static readonly InputAdapter.EVENT[] CHECK_EVENT_TBL = new InputAdapter.EVENT[] {
		InputAdapter.EVENT.BTL_PUT_BOMB,
		InputAdapter.EVENT.BTL_THROW_BOMB,
		InputAdapter.EVENT.BTL_PUNCH_BOMB,
		InputAdapter.EVENT.BTL_STOP_BOMB,
		InputAdapter.EVENT.BTL_SKILL_BEGIN,
		InputAdapter.EVENT.BTL_SKILL_END,
		InputAdapter.EVENT.BTL_THROW_BOMB_BY_REVENGE_CART,
	};

	private const int INVALID_INPUT_INDEX = -1; // 無効な入力インデックス.

	private IInputListener _listener = null;
	private int _index = INVALID_INPUT_INDEX;

	public BattleInput()
	{

	}

	public void init(int inputIndex, IInputListener inputListener)
	{
		_index = inputIndex;
		_listener = inputListener;
	}

	public void destroy()
	{
		_index = INVALID_INPUT_INDEX;
		_listener = null;
	}

	public InputData createInputData()
	{
		var inputAdapter = SingletonBaseWithGameObject<InputAdapter>.getInstance();
		var inData = InputData.INVAID_DATA;

		// ボタン系の入力チェック.
		for (var i = 0; i < CHECK_EVENT_TBL.Length; ++i)
		{
			var check_event = CHECK_EVENT_TBL[i];
			if (inputAdapter.getEvent(_index, check_event))
			{
				// Each event's enum value is used as its bit position in ev.
				inData.ev.up((int)check_event);
			}
		}

		float axisFixDot = SingletonBase<DefineManager>.getInstance().battleDef.axisFixDot;
		Vector2 axis = inputAdapter.getAxis(_index);
		// A stick at rest stays zero after Normalize, so both dot products are 0 and no snapping
		// happens.
		axis.Normalize();
		float dotU = Vector2.Dot(axis, Vector2.up);
		float dotR = Vector2.Dot(axis, Vector2.right);

		// 値が高すぎる場合、閾値に収まるように修正する.
		if (dotU > axisFixDot)
		{
			// Vertical is tested first; e.g. with axisFixDot 0.9, a stick at (0.2, 1) normalizes
			// to about (0.196, 0.981), dotU is 0.981, and it snaps to up.
			axis = Vector2.up;
		}
		else if (dotU < -axisFixDot)
		{
			axis = Vector2.down;
		}
		else if (dotR > axisFixDot)
		{
			axis = Vector2.right;
		}
		else if (dotR < -axisFixDot)
		{
			axis = Vector2.left;
		}

		// If no threshold is passed, the normalized diagonal is kept.
		inData.hv = axis;

		return inData;
	}

	public void update()
	{
		if (_listener == null)
		{
			return;
		}

		InputData inData = createInputData();

		_listener.onInput(_index, inData);
	}
}
