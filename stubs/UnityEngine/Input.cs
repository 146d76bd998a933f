// Stand-in for the engine's Input: key, button, axis and mouse state fed by the host, and the KeyCode enum.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Input state fed by the host (setKey / setButton / setAxis); the core calls endFrame at the end of
	/// each frame, so the Down/Up queries are true for exactly the frame after the change.
	/// </summary>
	public static class Input
	{
		/// <summary>
		/// Key and button state lives only in these static sets and is fed through setKey and
		/// setButton, unlike Unity, which reads the device. A key both pressed and released between
		/// two endFrame calls reads true for GetKeyDown and GetKeyUp but false for GetKey.
		/// </summary>
		private static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>(), _keysDown = new HashSet<KeyCode>(), _keysUp = new HashSet<KeyCode>();
		private static readonly HashSet<string> _buttons = new HashSet<string>(), _buttonsDown = new HashSet<string>(), _buttonsUp = new HashSet<string>();
		private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();

		/// <summary>Screen position of the mouse, as the host feeds it.</summary>
		public static Vector3 mousePosition { get; private set; }

		//---------------------------------------------------------------------------
		// host feeding
		//---------------------------------------------------------------------------
		public static void setMousePosition(float x, float y) { mousePosition = new Vector3(x, y, 0f); }

		public static void setKey(KeyCode key, bool held)
		{
			if (held && _keys.Add(key)) { _keysDown.Add(key); }
			else if (!held && _keys.Remove(key)) { _keysUp.Add(key); }
		}

		public static void setButton(string name, bool held)
		{
			if (held && _buttons.Add(name)) { _buttonsDown.Add(name); }
			else if (!held && _buttons.Remove(name)) { _buttonsUp.Add(name); }
		}

		/// <summary>
		/// Every axis is clamped to -1..1 here, unlike Unity, where mouse-delta axes such as mouse
		/// movement can go beyond that range.
		/// </summary>
		public static void setAxis(string name, float value) { _axes[name] = Mathf.Clamp(value, -1f, 1f); }

		/// <summary>Ends the frame: the Down/Up edges are cleared.</summary>
		public static void endFrame()
		{
			_keysDown.Clear(); _keysUp.Clear();
			_buttonsDown.Clear(); _buttonsUp.Clear();
		}

		/// <summary>Releases everything (EngineRuntime.reset, between runs).</summary>
		internal static void resetState()
		{
			_keys.Clear(); _buttons.Clear(); _axes.Clear(); mousePosition = Vector3.zero;
			endFrame();
		}

		//---------------------------------------------------------------------------
		// keys
		//---------------------------------------------------------------------------
		public static bool GetKey(KeyCode key) { return _keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return _keysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return _keysUp.Contains(key); }

		//---------------------------------------------------------------------------
		// buttons and axes
		//---------------------------------------------------------------------------
		public static bool GetButton(string buttonName) { return _buttons.Contains(buttonName); }
		/// <summary>
		/// A button or axis name that was never set gives false or 0 here, unlike Unity, which
		/// throws an ArgumentException for a name not set up in the input settings.
		/// </summary>
		public static bool GetButtonDown(string buttonName) { return _buttonsDown.Contains(buttonName); }
		public static bool GetButtonUp(string buttonName) { return _buttonsUp.Contains(buttonName); }

		/// <summary>The value last set for the axis (0 when never set); no smoothing.</summary>
		public static float GetAxis(string axisName) { float v; return _axes.TryGetValue(axisName, out v) ? v : 0f; }

		/// <summary>
		/// Always empty here, unlike Unity, which lists the connected joysticks.
		/// </summary>
		public static string[] GetJoystickNames() { return new string[0]; }

		//---------------------------------------------------------------------------
		// mouse (buttons 0..6 are the keys Mouse0..Mouse6)
		//---------------------------------------------------------------------------
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		/// <summary>
		/// A button number outside 0..6 reads whatever key code lies that far past Mouse0 (7 gives
		/// 323 + 7 = 330, JoystickButton0), unlike Unity, which throws an ArgumentException.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
	}

	//---------------------------------------------------------------------------
	// KeyCode
	//---------------------------------------------------------------------------
	/// <summary>The engine's key codes (plain keys are their ASCII codes).</summary>
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
		RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
		AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
		JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
		Joystick1Button0 = 350, Joystick1Button1, Joystick1Button2, Joystick1Button3, Joystick1Button4, Joystick1Button5, Joystick1Button6, Joystick1Button7, Joystick1Button8, Joystick1Button9,
		Joystick1Button10, Joystick1Button11, Joystick1Button12, Joystick1Button13, Joystick1Button14, Joystick1Button15, Joystick1Button16, Joystick1Button17, Joystick1Button18, Joystick1Button19,
		Joystick2Button0 = 370, Joystick2Button1, Joystick2Button2, Joystick2Button3, Joystick2Button4, Joystick2Button5, Joystick2Button6, Joystick2Button7, Joystick2Button8, Joystick2Button9,
		Joystick2Button10, Joystick2Button11, Joystick2Button12, Joystick2Button13, Joystick2Button14, Joystick2Button15, Joystick2Button16, Joystick2Button17, Joystick2Button18, Joystick2Button19,
		Joystick3Button0 = 390, Joystick3Button1, Joystick3Button2, Joystick3Button3, Joystick3Button4, Joystick3Button5, Joystick3Button6, Joystick3Button7, Joystick3Button8, Joystick3Button9,
		Joystick3Button10, Joystick3Button11, Joystick3Button12, Joystick3Button13, Joystick3Button14, Joystick3Button15, Joystick3Button16, Joystick3Button17, Joystick3Button18, Joystick3Button19,
		Joystick4Button0 = 410, Joystick4Button1, Joystick4Button2, Joystick4Button3, Joystick4Button4, Joystick4Button5, Joystick4Button6, Joystick4Button7, Joystick4Button8, Joystick4Button9,
		Joystick4Button10, Joystick4Button11, Joystick4Button12, Joystick4Button13, Joystick4Button14, Joystick4Button15, Joystick4Button16, Joystick4Button17, Joystick4Button18, Joystick4Button19,
	}
}
