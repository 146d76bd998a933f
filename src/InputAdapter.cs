using UnityEngine;

/// <summary>
/// The game's input reading: turns the keys and pad buttons held in the engine's Input into the
/// game's events (EVENT) and stick values, per controller index (0 to 7).
/// Controller 0 is the keyboard together with joystick 1; controller n is joystick n + 1. A pad's
/// buttons are its joystick keys (JoystickNButtonM: 0 A, 1 B, 2 X, 3 Y, 4 L, 5 R, 6 ZL, 7 ZR,
/// 8 PLUS, 9 MINUS) and its stick the axes "JoystickNX" and "JoystickNY" (up is positive).
/// Keyboard: arrows stick, Z A, X B, C X, V Y, Q L, W R, E ZL, R ZR, Return PLUS, Backspace MINUS.
/// </summary>
public class InputAdapter : SingletonBaseWithGameObject<InputAdapter>
{
	//--------------------------------------------------
	// 定数
	//--------------------------------------------------
	/// <summary>How a controller is held.</summary>
	public enum STYLE
	{
		FULL_KEY,
		HANDHELD,
		JOY_DUAL,
		JOY_LEFT,
		JOY_RIGHT,
	}

	/// <summary>
	/// The game's input events. The battle events come first: their values are the bit positions
	/// of the battle input's 16-bit button set.
	/// </summary>
	public enum EVENT
	{
		BTL_PUT_BOMB = 0,				// A を押した
		BTL_THROW_BOMB,					// X を押した
		BTL_PUNCH_BOMB,					// B を押した
		BTL_STOP_BOMB,					// ZL か ZR を押した
		BTL_SKILL_BEGIN,				// Y を押した
		BTL_SKILL_END,					// Y を離した
		BTL_THROW_BOMB_BY_REVENGE_CART,	// A を押した
		BTL_STRY_CAMERA_L_BEGIN,		// L を押した
		BTL_STRY_CAMERA_L_CONTINUE,		// L を押している
		BTL_STRY_CAMERA_R_BEGIN,		// R を押した
		BTL_STRY_CAMERA_R_CONTINUE,		// R を押している
		UI_UP,							// 上に倒している
		UI_DOWN,						// 下に倒している
		UI_LEFT,						// 左に倒している
		UI_RIGHT,						// 右に倒している
		UI_SUBMIT,						// A を押した
		UI_CANCEL,						// B を押した
		UI_UTIL1,						// X を押した
		UI_TAB_L,						// L を押した
		UI_TAB_R,						// R を押した
		UI_PAUSE,						// PLUS を押した
		UI_ANY,							// どれかのボタンを押した
	}

	/// <summary>Rumble of a controller: the low and high band's amplitude and frequency.</summary>
	public struct VibArg
	{
		public float amplitudeLow;
		public float amplitudeHigh;
		public float frequencyLow;
		public float frequencyHigh;
	}

	private enum BUTTON
	{
		A, B, X, Y, L, R, ZL, ZR, PLUS, MINUS,
		MAX
	}

	private const int PAD_MAX = 8;

	// スティックを倒したとみなす量
	private const float DIRECTION_THRESHOLD = 0.5f;

	// ジョイスティックのボタン数 (KeyCode は 1本あたり 20)
	private const int JOYSTICK_BUTTON_STRIDE = 20;

	// コントローラー 0 のキーボード割り当て (BUTTON 順)
	private static readonly KeyCode[] KEYBOARD_BUTTONS = new KeyCode[]
	{
		KeyCode.Z, KeyCode.X, KeyCode.C, KeyCode.V, KeyCode.Q, KeyCode.W, KeyCode.E, KeyCode.R, KeyCode.Return, KeyCode.Backspace,
	};

	//--------------------------------------------------
	// 変数
	//--------------------------------------------------
	// 一度でも入力があったパッド (抜き差しを知る手段がないので、入力で接続とみなす)
	private bool[]	_isUsed			= new bool[PAD_MAX];

	private bool	_isVibratable	= true;

	//--------------------------------------------------
	// プロパティ
	//--------------------------------------------------
	/// <summary>Whether rumble is allowed (the option setting).</summary>
	public bool isVibratable
	{
		get { return _isVibratable; }
		set { _isVibratable = value; }
	}

	//--------------------------------------------------
	// メソッド
	//--------------------------------------------------
	/// <summary>The number of connected controllers.</summary>
	public int getPadCount()
	{
		int count = 0;
		for( int i = 0; i < PAD_MAX; ++i )
		{
			if( isConnected( i ) )
			{
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// Controller 0 (the keyboard) is always connected. Another pad counts as connected when the
	/// engine names its joystick, or from its first button press or stick move on.
	/// </summary>
	public bool isConnected( int padIndex )
	{
		if( padIndex < 0 || padIndex >= PAD_MAX )
		{
			return false;
		}
		if( padIndex == 0 || _isUsed[padIndex] )
		{
			return true;
		}

		string[] joystickNames = Input.GetJoystickNames();
		if( padIndex < joystickNames.Length && !string.IsNullOrEmpty( joystickNames[padIndex] ) )
		{
			return true;
		}

		bool isUsed = getAxis( padIndex ) != Vector2.zero;
		for( int i = 0; i < (int)BUTTON.MAX && !isUsed; ++i )
		{
			isUsed = isHeld( padIndex, (BUTTON)i );
		}
		_isUsed[padIndex] = isUsed;
		return isUsed;
	}

	/// <summary>Every controller here is a full-key pad (or the keyboard).</summary>
	public STYLE getStyle( int padIndex )
	{
		return STYLE.FULL_KEY;
	}

	/// <summary>
	/// The stick of the controller, each axis from -1 to 1, up and right positive. Controller 0
	/// adds the arrow keys to joystick 1's stick.
	/// </summary>
	public Vector2 getAxis( int padIndex )
	{
		if( padIndex < 0 || padIndex >= PAD_MAX )
		{
			return Vector2.zero;
		}

		string joystick = "Joystick" + ( padIndex + 1 );
		Vector2 axis = new Vector2( Input.GetAxis( joystick + "X" ), Input.GetAxis( joystick + "Y" ) );
		if( padIndex == 0 )
		{
			if( Input.GetKey( KeyCode.RightArrow ) ) {	axis.x += 1f;	}
			if( Input.GetKey( KeyCode.LeftArrow ) ) {	axis.x -= 1f;	}
			if( Input.GetKey( KeyCode.UpArrow ) ) {		axis.y += 1f;	}
			if( Input.GetKey( KeyCode.DownArrow ) ) {	axis.y -= 1f;	}
		}
		return Vector2.ClampMagnitude( axis, 1f );
	}

	/// <summary>Whether the event happens this frame on the controller.</summary>
	public bool getEvent( int padIndex, EVENT ev )
	{
		if( padIndex < 0 || padIndex >= PAD_MAX )
		{
			return false;
		}

		switch( ev )
		{
		case EVENT.BTL_PUT_BOMB:					return isDown( padIndex, BUTTON.A );
		case EVENT.BTL_THROW_BOMB:					return isDown( padIndex, BUTTON.X );
		case EVENT.BTL_PUNCH_BOMB:					return isDown( padIndex, BUTTON.B );
		case EVENT.BTL_STOP_BOMB:					return isDown( padIndex, BUTTON.ZL ) || isDown( padIndex, BUTTON.ZR );
		case EVENT.BTL_SKILL_BEGIN:					return isDown( padIndex, BUTTON.Y );
		case EVENT.BTL_SKILL_END:					return isUp( padIndex, BUTTON.Y );
		case EVENT.BTL_THROW_BOMB_BY_REVENGE_CART:	return isDown( padIndex, BUTTON.A );
		case EVENT.BTL_STRY_CAMERA_L_BEGIN:			return isDown( padIndex, BUTTON.L );
		case EVENT.BTL_STRY_CAMERA_L_CONTINUE:		return isHeld( padIndex, BUTTON.L );
		case EVENT.BTL_STRY_CAMERA_R_BEGIN:			return isDown( padIndex, BUTTON.R );
		case EVENT.BTL_STRY_CAMERA_R_CONTINUE:		return isHeld( padIndex, BUTTON.R );
		case EVENT.UI_UP:							return getAxis( padIndex ).y >= DIRECTION_THRESHOLD;
		case EVENT.UI_DOWN:							return getAxis( padIndex ).y <= -DIRECTION_THRESHOLD;
		case EVENT.UI_LEFT:							return getAxis( padIndex ).x <= -DIRECTION_THRESHOLD;
		case EVENT.UI_RIGHT:						return getAxis( padIndex ).x >= DIRECTION_THRESHOLD;
		case EVENT.UI_SUBMIT:						return isDown( padIndex, BUTTON.A );
		case EVENT.UI_CANCEL:						return isDown( padIndex, BUTTON.B );
		case EVENT.UI_UTIL1:						return isDown( padIndex, BUTTON.X );
		case EVENT.UI_TAB_L:						return isDown( padIndex, BUTTON.L );
		case EVENT.UI_TAB_R:						return isDown( padIndex, BUTTON.R );
		case EVENT.UI_PAUSE:						return isDown( padIndex, BUTTON.PLUS );
		case EVENT.UI_ANY:
			for( int i = 0; i < (int)BUTTON.MAX; ++i )
			{
				if( isDown( padIndex, (BUTTON)i ) )
				{
					return true;
				}
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Makes every controller a single one held by one player. Full-key pads are single
	/// already, so nothing changes here.
	/// </summary>
	public void setAllAssignmentModeSingle()
	{
	}

	/// <summary>
	/// Rumbles the controller for time seconds (-1: until stopped) after delayTime, fading in and
	/// out. No rumble device is driven in this build, so nothing is output.
	/// </summary>
	public void vibration( int ctrlIndex, VibArg vibArg, float time, float fadeInTime, float fadeOutTime, float delayTime = 0.0f )
	{
	}

	//--------------------------------------------------
	// メソッド(private)
	//--------------------------------------------------
	// JoystickNButtonM: the engine's key for joysticks 1 to 4; joysticks 5 to 8 have no key code,
	// so their buttons are read by that name.
	private static KeyCode joystickKey( int padIndex, BUTTON button )
	{
		return KeyCode.JoystickButton0 + ( padIndex + 1 ) * JOYSTICK_BUTTON_STRIDE + (int)button;
	}

	private static string joystickButtonName( int padIndex, BUTTON button )
	{
		return "Joystick" + ( padIndex + 1 ) + "Button" + (int)button;
	}

	private static bool isHeld( int padIndex, BUTTON button )
	{
		return Input.GetKey( joystickKey( padIndex, button ) ) || Input.GetButton( joystickButtonName( padIndex, button ) )
			|| ( padIndex == 0 && Input.GetKey( KEYBOARD_BUTTONS[(int)button] ) );
	}

	private static bool isDown( int padIndex, BUTTON button )
	{
		return Input.GetKeyDown( joystickKey( padIndex, button ) ) || Input.GetButtonDown( joystickButtonName( padIndex, button ) )
			|| ( padIndex == 0 && Input.GetKeyDown( KEYBOARD_BUTTONS[(int)button] ) );
	}

	private static bool isUp( int padIndex, BUTTON button )
	{
		return Input.GetKeyUp( joystickKey( padIndex, button ) ) || Input.GetButtonUp( joystickButtonName( padIndex, button ) )
			|| ( padIndex == 0 && Input.GetKeyUp( KEYBOARD_BUTTONS[(int)button] ) );
	}
}
