/*
 * Turns one frame of battle input into commands for the player, revenge-cart and escort-target
 * controllers. The caller first sets the allowed input level with setInputAllowType: NONE blocks
 * everything, READY permits only stick movement, and BATTLE also permits button actions. Player
 * and escort commands are both built by createPlayerCmdInternal, while the cart builds its own
 * command in a reused buffer. A command is forwarded only when isExists reports that it holds
 * something.
 */
using UnityEngine;

// プレイヤーコントローラーにコマンドを渡すクラス
// ※入力からコマンドを生成する
public class CommandSetterFromBattleInput
{
	public enum INPUT_ALLOW_TYPE
	{
		NONE,
		READY,	// スタート可能
		BATTLE,	// バトル入力可能
	}
	/// <summary>
	/// Starts at NONE, so no command of any kind is produced until setInputAllowType is called.
	/// </summary>
	private INPUT_ALLOW_TYPE _inputAllowType = INPUT_ALLOW_TYPE.NONE;

	/// <summary>
	/// Reused on every call instead of allocating; reset clears the previous frame's contents
	/// before it is refilled.
	/// </summary>
	private RevengeCart.Cmd _tmpRevengeCartCmd = new RevengeCart.Cmd();
	/// <summary>
	/// Reused buffer, reset before each copy so nothing carries over from an earlier frame.
	/// </summary>
	private EscortTarget.Cmd _tmpEscortTargetCmd = new EscortTarget.Cmd();

	public CommandSetterFromBattleInput()
	{
	}
	// 指定した入力を許可する
	public void setInputAllowType(INPUT_ALLOW_TYPE inputAllowType)
	{
		_inputAllowType = inputAllowType;
	}

	// プレイヤーコントローラに渡すコマンドを生成
	public void setPlayerCmd(PlayerController player, int playerIndex, BattleInput.InputData inData)
	{
		if(player == null){ return; }

		Player.Cmd plCmd = createPlayerCmdInternal(inData);

		// 存在しているかどうか
		if(plCmd.isExists())
		{
			// プレイヤーコントローラにコマンドを送る
			player.command(playerIndex, plCmd);
		}
	}
	// 復讐のカートコントローラに渡すコマンドを生成
	public void setRevengeCartCmd(RevengeCartController revengeCart, int revengeCartIndex, BattleInput.InputData inData)
	{
		if(revengeCart == null){ return; }
		bool isAllowedAct		= this.isAllowedAct();
		bool isAllowedMove		= this.isAllowedMove();

		_tmpRevengeCartCmd.reset();

		// ボムを投げる
		if(isAllowedAct)
		{
			// Triggers on release (isUp) of the cart bomb button, not on press.
			if(inData.ev.isUp(BattleInput.EV.ID.CART_THROW_BOMB))
			{
				_tmpRevengeCartCmd.actCmd = RevengeCart.ACT_CMD.THROW_BOMB;
			}
		}

		// スティック入力値を取得
		if(isAllowedMove)
		{
			Vector2 stick = inData.hv;
			if((isAllowedMove && stick.x != 0f) ||
				stick.y != 0f)
			{
				// The 2D stick maps onto the ground plane, with stick x becoming world x and stick
				// y becoming world z; for example (0.5, -1) becomes (0.5, 0, -1).
				Vector3 stickVec3 = new Vector3(stick.x, 0f, stick.y);
				_tmpRevengeCartCmd.movCmd				= RevengeCart.MOV_CMD.DIFF;
				_tmpRevengeCartCmd.movDiff				= stickVec3;
			}
		}

		if(_tmpRevengeCartCmd.isExists())
		{
			// カートコントローラにコマンドを送る
			revengeCart.command(revengeCartIndex, _tmpRevengeCartCmd);
		}
	}
	public void setEscortTargetCmd(EscortTargetController escortTarget, int playerIndex, BattleInput.InputData inData)
	{
		if(escortTarget == null){ return; }

		Player.Cmd plCmd = createPlayerCmdInternal(inData);
		_tmpEscortTargetCmd.reset();
		// The escort target is driven by the same buttons and stick mapping as a player, through a
		// copy of the player command.
		_tmpEscortTargetCmd.copyFrom(plCmd);

		// 存在しているかどうか
		if(_tmpEscortTargetCmd.isExists())
		{
			// 護衛対象コントローラにコマンドを送る
			escortTarget.command(playerIndex, _tmpEscortTargetCmd);
		}
	}
	/// <summary>
	/// Builds a fresh command on each call. Only the first released button in the chain below is
	/// used, so ENTER wins over OPTION if both are released in the same frame. Put, skill begin and
	/// skill end are flagged as delayed actions.
	/// </summary>
	private Player.Cmd createPlayerCmdInternal(BattleInput.InputData inData)
	{
		Player.Cmd plCmd = new Player.Cmd();

		bool isAllowedAct		= this.isAllowedAct();
		bool isAllowedMove		= this.isAllowedMove();

		// アクション入力
		if(isAllowedAct)
		{
			// 置く
			if(inData.ev.isUp(BattleInput.EV.ID.ENTER))
			{
				plCmd.actCmd = Player.ACT_CMD.PUT_BOMB;
				plCmd.isActDelay = true;
			}
			// パンチ
			else if(inData.ev.isUp(BattleInput.EV.ID.OPTION))
			{
				plCmd.actCmd = Player.ACT_CMD.PUNCH_BOMB;
			}
			// 止める
			else if(inData.ev.isUp(BattleInput.EV.ID.FIRE))
			{
				plCmd.actCmd = Player.ACT_CMD.STOP_BOMB;
			}
			// スキル開始
			else if(inData.ev.isUp(BattleInput.EV.ID.JUMP_PRESS))
			{
				plCmd.actCmd = Player.ACT_CMD.SKILL_BEGIN;
				plCmd.isActDelay = true;
			}
			// スキル終了
			else if(inData.ev.isUp(BattleInput.EV.ID.JUMP))
			{
				plCmd.actCmd = Player.ACT_CMD.SKILL_END;
				plCmd.isActDelay = true;
			}
			// 遠投
			else if(inData.ev.isUp(BattleInput.EV.ID.CONFIRM))
			{
				plCmd.actCmd = Player.ACT_CMD.THROW_BOMB;
			}
		}

		// スティック入力値を取得
		if(isAllowedMove)
		{
			Vector2 stick = inData.hv;
			if((isAllowedMove && stick.x != 0f) ||
				stick.y != 0f)
			{
				Vector3 stickVec3 = new Vector3(stick.x, 0f, stick.y);
				plCmd.movCmd				= Player.MOV_CMD.DIFF;
				plCmd.movDiff				= stickVec3;
				// The same vector sets both the movement delta and the facing, so the player turns
				// toward where the stick points.
				plCmd.isMovDelay			= true;
				
				plCmd.dirCmd				= Player.DIR_CMD.SET;
				plCmd.dir					= stickVec3;
			}
		}
		
		return plCmd;
	}

	// 移動入力を許可されているか
	private bool isAllowedMove()
	{
		return _inputAllowType == INPUT_ALLOW_TYPE.READY ||
			_inputAllowType == INPUT_ALLOW_TYPE.BATTLE;
	}
	// 動作入力を許可されているか
	private bool isAllowedAct()
	{
		return _inputAllowType == INPUT_ALLOW_TYPE.BATTLE;
	}
}
