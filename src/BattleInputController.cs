/*
 * Keeps one BattleInput for each player slot named in init, in an array of PLAYER_MAX entries
 * where unlisted slots are null. update drives every slot or a single slot, and getInputData
 * samples a slot without notifying the listener.
 */
using UnityEngine;

/// <summary>
/// 各プレイヤーの入力管理クラス.
/// </summary>
public class BattleInputController
{
	BattleInput[] _inputs = null;

	public BattleInputController()
	{

	}

	public void init(BattleInput.IInputListener inputListener, int[] inputIndices)
	{
		if (inputIndices == null ||
			inputIndices.Length <= 0)
		{
			return;
		}

		int inputMax = inputIndices.Length;
		_inputs = new BattleInput[BattleDef.PLAYER_MAX]; // バトルに参加する可能性のあるプレイヤー数で初期化.

		int ii = 0;
		for (int i = 0; i < _inputs.Length; ++i)
		{
			// Matching walks inputIndices in step with the slots, so the indices must be ascending
			// and below PLAYER_MAX; [1, 3] creates slots 1 and 3, while [3, 1] creates only slot
			// 3.
			if (ArrayExtension.isValidIndex(inputIndices, ii) && i == inputIndices[ii])
			{
				BattleInput input = new BattleInput();
				input.init(i, inputListener);
				_inputs[i] = input;
				++ii;
			}
			else
			{
				_inputs[i] = null;
			}
		}
	}

	public void destroy()
	{
		if (_inputs == null)
		{
			return;
		}

		for (int i = 0; i < _inputs.Length; ++i)
		{
			if (_inputs[i] != null)
			{
				_inputs[i].destroy();
			}
			_inputs[i] = null;
		}

		_inputs = null;
	}

	public void update()
	{
		if (_inputs == null)
		{
			return;
		}

		for (int i = 0; i < _inputs.Length; ++i)
		{
			if (_inputs[i] == null)
			{
				continue;
			}
			_inputs[i].update();
		}
	}

	public void update(int index)
	{
		if (_inputs == null ||
			ArrayExtension.isValidIndex(_inputs, index) == false ||
			_inputs[index] == null)
		{
			return;
		}

		_inputs[index].update();
	}

	public BattleInput.InputData getInputData(int index)
	{
		if (_inputs == null ||
			ArrayExtension.isValidIndex(_inputs, index) == false ||
			_inputs[index] == null)
		{
			// An out-of-range or empty slot returns neutral data.
			return BattleInput.InputData.INVAID_DATA;
		}

		return _inputs[index].createInputData();
	}
}
