using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The game's input module: each frame it reads the control player's controller through
/// InputAdapter and sends move, submit and cancel events to the selected object, as the engine's
/// standalone module does with its axes and buttons. A held direction moves once at once, again
/// after the repeat delay, then every inputInterval seconds.
/// </summary>
public class CustomInputModule : BaseInputModule
{
	//--------------------------------------------------
	// 変数
	//--------------------------------------------------
	/// <summary>押しっぱなしでリピートが始まるまでの時間[秒]</summary>
	[SerializeField]
	private float	_repeatDelay	= 0.5f;

	/// <summary>リピート中の移動間隔[秒]</summary>
	[SerializeField]
	private float	_inputInterval	= 0.15f;

	/// <summary>移動とみなすスティックの量</summary>
	[SerializeField]
	private float	_moveDeadZone	= 0.5f;

	// 操作するプレイヤー
	private int				_controlPlayer	= 0;

	// 押しっぱなしの方向と次の移動までの時間
	private MoveDirection	_holdDirection	= MoveDirection.None;
	private float			_repeatTimer	= 0f;

	//--------------------------------------------------
	// プロパティ
	//--------------------------------------------------
	/// <summary>Seconds between repeated moves while a direction is held.</summary>
	public float inputInterval { get { return _inputInterval; } }

	//--------------------------------------------------
	// メソッド
	//--------------------------------------------------
	/// <summary>Only this player's controller drives the UI from now on.</summary>
	public void setControlPlayer( int playerIndex )
	{
		_controlPlayer = playerIndex;
	}

	/// <summary>A held direction starts over when the module is switched back on.</summary>
	public override void ActivateModule()
	{
		base.ActivateModule();
		_holdDirection = MoveDirection.None;
		_repeatTimer = 0f;
	}

	/// <summary>
	/// Sends this frame's move to the selected object; when no move was used, a submit or a
	/// cancel pressed this frame.
	/// </summary>
	public override void Process()
	{
		InputAdapter input = SingletonBaseWithGameObject<InputAdapter>.getInstance();
		GameObject selected = eventSystem.currentSelectedGameObject;

		bool usedEvent = sendMoveEvent( input, selected );
		if( usedEvent || selected == null )
		{
			return;
		}

		if( input.getEvent( _controlPlayer, InputAdapter.EVENT.UI_SUBMIT ) )
		{
			ExecuteEvents.Execute( selected, GetBaseEventData(), ExecuteEvents.submitHandler );
		}
		if( input.getEvent( _controlPlayer, InputAdapter.EVENT.UI_CANCEL ) )
		{
			ExecuteEvents.Execute( selected, GetBaseEventData(), ExecuteEvents.cancelHandler );
		}
	}

	//--------------------------------------------------
	// メソッド(private)
	//--------------------------------------------------
	/// <summary>
	/// Sends a move for a direction held on the stick or the arrows: at once when it is newly
	/// held, then after the repeat delay, then every inputInterval (real time, so pauses do not
	/// stop the menus). Returns whether the move event was used.
	/// </summary>
	private bool sendMoveEvent( InputAdapter input, GameObject selected )
	{
		Vector2 axis = input.getAxis( _controlPlayer );
		AxisEventData axisEventData = GetAxisEventData( axis.x, axis.y, _moveDeadZone );
		MoveDirection direction = axisEventData.moveDir;

		if( direction == MoveDirection.None )
		{
			_holdDirection = MoveDirection.None;
			return false;
		}

		if( direction != _holdDirection )
		{
			_holdDirection = direction;
			_repeatTimer = _repeatDelay;
		}
		else
		{
			_repeatTimer -= Time.unscaledDeltaTime;
			if( _repeatTimer > 0f )
			{
				return false;
			}
			_repeatTimer += _inputInterval;
		}

		if( selected == null )
		{
			return false;
		}
		ExecuteEvents.Execute( selected, axisEventData, ExecuteEvents.moveHandler );
		return axisEventData.used;
	}
}
