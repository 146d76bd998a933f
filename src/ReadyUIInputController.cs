/*
 * Gives UI code per-controller input queries, with key-repeat throttling for directions. Six
 * ReadyUIController objects each poll UIUtility for one controller number and run their own repeat
 * timer in Update. They are reached through two lookup tables. In _controllerSet, slot i is always
 * controller i. In _displayControllerSet, display slots are bound by conectDisplay, and unbound
 * slots return no input. A shared dummy controller fills every empty slot, so lookups never meet
 * null.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ReadyUIInputController : MonoBehaviour
{
	public const int CONTROLLER_MAX = 6;

	public const int INVALID_CONTROLLER_INDEX = -1;

	// 入力のインターバルで使います
	[SerializeField]
	private CustomInputModule _inputModule;

	/// <summary>
	/// One controller's view of input, implemented by a live controller and by a dummy that reports
	/// nothing.
	/// </summary>
	private interface IController
	{
		bool isInputAny();
		bool isInputSubmit();
		bool isInputCancel();
		bool isInputTabL();
		bool isInputTabR();
		UnityEngine.EventSystems.MoveDirection moveDirection();
		UnityEngine.EventSystems.MoveDirection moveDirectionNoInterval();
		int getControllerIndex();
	}

	/// <summary>
	/// Lookup by slot. An index outside 0..5 yields false, None or INVALID_CONTROLLER_INDEX.
	/// </summary>
	public interface IControllerSet
	{
		bool isInputAny(int index);
		bool isInputSubmit(int index);
		bool isInputCancel(int index);
		bool isInputTabL(int index);
		bool isInputTabR(int index);
		UnityEngine.EventSystems.MoveDirection moveDirection(int index);
		UnityEngine.EventSystems.MoveDirection moveDirectionNoInterval(int index);
		int getControllerIndex(int index);
	}

	private class ControllerSet : IControllerSet
	{
		/// <summary>
		/// Starts with every slot on the shared dummy. DUMMY_CONTROLLER is static, so it exists
		/// before any set is built.
		/// </summary>
		private IController[] _iControllers = new IController[]
		{
			DUMMY_CONTROLLER,
			DUMMY_CONTROLLER,
			DUMMY_CONTROLLER,
			DUMMY_CONTROLLER,
			DUMMY_CONTROLLER,
			DUMMY_CONTROLLER,
		};

		public ControllerSet()
		{
			
		}

		public void setController(int index, IController iController)
		{
			if (isInvalidIndex(index))
			{
				return;
			}

			// Null becomes the dummy, so every slot always holds a usable controller.
			_iControllers[index] = iController != null ? iController : DUMMY_CONTROLLER;
		}



		#region IControllerSet

		public bool isInputAny(int index)
		{
			if (isInvalidIndex(index))
			{
				return false;
			}

			return _iControllers[index].isInputAny();
		}

		public bool isInputSubmit(int index)
		{
			if (isInvalidIndex(index))
			{
				return false;
			}

			return _iControllers[index].isInputSubmit();
		}

		public bool isInputCancel(int index)
		{
			if (isInvalidIndex(index))
			{
				return false;
			}

			return _iControllers[index].isInputCancel();
		}

		public bool isInputTabL(int index)
		{
			if (isInvalidIndex(index))
			{
				return false;
			}

			return _iControllers[index].isInputTabL();
		}

		public bool isInputTabR(int index)
		{
			if (isInvalidIndex(index))
			{
				return false;
			}

			return _iControllers[index].isInputTabR();
		}

		public UnityEngine.EventSystems.MoveDirection moveDirection(int index)
		{
			if (isInvalidIndex(index))
			{
				return MoveDirection.None;
			}

			return _iControllers[index].moveDirection();
		}

		public UnityEngine.EventSystems.MoveDirection moveDirectionNoInterval(int index)
		{
			if (isInvalidIndex(index))
			{
				return MoveDirection.None;
			}

			return _iControllers[index].moveDirectionNoInterval();
		}

		/// <summary>
		/// Unbinds all slots by pointing them back at the dummy.
		/// </summary>
		public void reset()
		{
			for (int i = 0; i < _iControllers.Length; ++i)
			{
				_iControllers[i] = DUMMY_CONTROLLER;
			}
		}

		public int getControllerIndex(int index)
		{
			if (isInvalidIndex(index))
			{
				return INVALID_CONTROLLER_INDEX;
			}

			return _iControllers[index].getControllerIndex();
		}

		#endregion IControllerSet

		private bool isInvalidIndex(int index)
		{
			return !_iControllers.isValidIndex(index);
		}
	}

	private class DummyController : IController
	{
		public DummyController()
		{
			
		}

		public bool isInputAny() { return false; }
		public bool isInputSubmit() { return false; }
		public bool isInputCancel() { return false; }
		public bool isInputTabL() { return false; }
		public bool isInputTabR() { return false; }
		public UnityEngine.EventSystems.MoveDirection moveDirection() { return MoveDirection.None; }
		public UnityEngine.EventSystems.MoveDirection moveDirectionNoInterval() { return MoveDirection.None; }
		public int getControllerIndex() { return INVALID_CONTROLLER_INDEX; }
	}

	/// <summary>
	/// Polls UIUtility with _controllerIndex, which is -1 while disconnected.
	/// </summary>
	private class ReadyUIController : IController
	{
		/// <summary>
		/// Repeat countdown for a held direction, kept at 0 while no direction is held.
		/// </summary>
		public float _inputTimer = 0.0f;

		// Set on the frame the delay restarts, so that frame still reports the direction.
		private bool _inputRestarted = false;

		public int _controllerIndex = INVALID_CONTROLLER_INDEX;

		public ReadyUIController()
		{
			
		}

		/// <summary>
		/// Must run once per frame before moveDirection is read. A read earlier in the frame sees
		/// the previous frame's timer and flag.
		/// </summary>
		public void update(CustomInputModule inputModule)
		{
			_inputTimer -= Time.deltaTime;
			_inputRestarted = false;

			UnityEngine.EventSystems.MoveDirection dir = UIUtility.getInputDirection(_controllerIndex);

			if (dir == MoveDirection.None)
			{
				_inputTimer = 0.0f;
			}
			else
			{
				// Fires when the timer has run out. With a 0.2 s interval, a held direction is
				// reported on the first frame and then about every 0.2 s. With no input module the
				// interval is 0, so the direction is reported every frame.
				if (_inputTimer <= 0.0f)
				{
					_inputTimer = inputModule != null ? inputModule.inputInterval : 0.0f;
					_inputRestarted = true;
				}
			}
		}

		public void connect(int controllerIndex)
		{
			_controllerIndex = controllerIndex;
		}

		public void disconnect()
		{
			_controllerIndex = INVALID_CONTROLLER_INDEX;
		}

		#region IController

		public bool isInputAny()
		{
			return UIUtility.isInputAny(_controllerIndex);
		}

		public bool isInputSubmit()
		{
			return UIUtility.isInputSubmit(_controllerIndex);
		}

		public bool isInputCancel()
		{
			return UIUtility.isInputCancel(_controllerIndex);
		}

		public bool isInputTabL()
		{
			return UIUtility.isInputTabL(_controllerIndex);
		}

		public bool isInputTabR()
		{
			return UIUtility.isInputTabR(_controllerIndex);
		}

		public UnityEngine.EventSystems.MoveDirection moveDirection()
		{
			// Between repeats the direction is hidden. On the restart frame it passes through even
			// though the timer was just reloaded above zero.
			if (_inputTimer > 0.0f && !_inputRestarted)
			{
				return MoveDirection.None;
			}

			return UIUtility.getInputDirection(_controllerIndex);

		}

		/// <summary>
		/// Raw direction with no repeat throttling.
		/// </summary>
		public UnityEngine.EventSystems.MoveDirection moveDirectionNoInterval()
		{
			return UIUtility.getInputDirection(_controllerIndex);
		}

		public int getControllerIndex()
		{
			return _controllerIndex;
		}

		#endregion
	}

	private ControllerSet _displayControllerSet = new ControllerSet();
	private ControllerSet _controllerSet = new ControllerSet();

	private ReadyUIController[] _uiController = new ReadyUIController[]
	{
		new ReadyUIController(),
		new ReadyUIController(),
		new ReadyUIController(),
		new ReadyUIController(),
		new ReadyUIController(),
		new ReadyUIController(),
	};

	private static readonly DummyController DUMMY_CONTROLLER = new DummyController();

	/// <summary>
	/// Gives the controller in that slot the same controller number. Out-of-range numbers are
	/// ignored.
	/// </summary>
	public void conect(int controllerIndex)
	{
		if (!_uiController.isValidIndex(controllerIndex))
		{
			return;
		}

		_uiController[controllerIndex].connect(controllerIndex);
	}

	public void disconect(int controllerIndex)
	{
		if (!_uiController.isValidIndex(controllerIndex))
		{
			return;
		}

		_uiController[controllerIndex].disconnect();
	}

	public void conectDisplay(int controllerIndex, int displayIndex)
	{
		if (!_uiController.isValidIndex(controllerIndex))
		{
			return;
		}

		ReadyUIController controller = _uiController[controllerIndex];

		controller.connect(controllerIndex);

		// setController ignores an invalid displayIndex, but the controller has already been
		// connected.
		_displayControllerSet.setController(displayIndex, controller);
	}

	public void disconectDisplay(int controllerIndex, int displayIndex)
	{
		if (!_uiController.isValidIndex(controllerIndex))
		{
			return;
		}

		ReadyUIController controller = _uiController[controllerIndex];

		controller.disconnect();

		// Clears the display slot whichever controller it held.
		_displayControllerSet.setController(displayIndex, DUMMY_CONTROLLER);
	}

	public IControllerSet getDisplayControllerSet()
	{
		return _displayControllerSet;
	}

	public IControllerSet getControllerSet()
	{
		return _controllerSet;
	}

	/// <summary>
	/// Disconnects every controller and unbinds every display slot. _controllerSet keeps its fixed
	/// mapping, and its controllers now poll index -1.
	/// </summary>
	public void reset()
	{
		for (int i = 0; i < _uiController.Length; ++i)
		{
			_uiController[i].disconnect();
		}

		_displayControllerSet.reset();
	}

	/// <summary>
	/// Binds slot i to controller i. Nothing else in this class changes this mapping.
	/// </summary>
	void Awake()
	{
		// 各コントローラーを登録
		for (int i = 0; i < _uiController.Length; ++i)
		{
			_controllerSet.setController(i, _uiController[i]);
		}
	}

	/// <summary>
	/// Advances every controller's repeat timer, whether connected or not.
	/// </summary>
	void Update()
	{
		for (int i = 0; i < _uiController.Length; ++i)
		{
			_uiController[i].update(_inputModule);
		}
	}
}
