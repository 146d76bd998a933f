// Stand-in for the engine's EventSystem, UIBehaviour and BaseInputModule: the selection, the pointer over the UI, and the input module that turns input into events.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
	/// <summary>Base of the UI components: a MonoBehaviour with overridable life-cycle messages.</summary>
	public abstract class UIBehaviour : MonoBehaviour {
		protected virtual void Awake() {}
		protected virtual void OnEnable() {}
		protected virtual void OnDisable() {}

		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	//--------------------------------------------------------------
	/// <summary>
	/// Keeps the selected object and runs the current input module once a frame. current is the
	/// first enabled EventSystem, as in the engine.
	/// </summary>
	public class EventSystem : UIBehaviour {
		private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

		[System.NonSerialized] private readonly List<BaseInputModule> _modules = new List<BaseInputModule>();
		[System.NonSerialized] private BaseInputModule _currentInputModule;
		[System.NonSerialized] private GameObject _currentSelected;
		[System.NonSerialized] private bool _selectionGuard;
		[System.NonSerialized] private BaseEventData _dummyData;

		public static EventSystem current {
			get {
				// Systems destroyed without being disabled (a reset) drop out here.
				s_EventSystems.RemoveAll(s => s == null);
				return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
			}
		}

		public GameObject currentSelectedGameObject { get { return _currentSelected; } }
		public BaseInputModule currentInputModule { get { return _currentInputModule; } }

		/// <summary>Collects the enabled input modules on this object.</summary>
		private void updateModules() {
			_modules.Clear();
			foreach (BaseInputModule m in GetComponents<BaseInputModule>()) {
				if (m != null && m.IsActive()) {
					_modules.Add(m);
				}
			}
		}

		public void SetSelectedGameObject(GameObject selected) {
			if (_dummyData == null) {
				_dummyData = new BaseEventData(this);
			}
			SetSelectedGameObject(selected, _dummyData);
		}

		/// <summary>Sends OnDeselect to the old selection and OnSelect to the new one.</summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) {
			if (_selectionGuard) {
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}
			_selectionGuard = true;
			if (selected == _currentSelected) {
				_selectionGuard = false;
				return;
			}
			ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.deselectHandler);
			_currentSelected = selected;
			ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.selectHandler);
			_selectionGuard = false;
		}

		protected override void OnEnable() {
			base.OnEnable();
			s_EventSystems.Add(this);
		}

		protected override void OnDisable() {
			if (_currentInputModule != null) {
				_currentInputModule.DeactivateModule();
				_currentInputModule = null;
			}
			s_EventSystems.Remove(this);
			base.OnDisable();
		}

		/// <summary>
		/// Sends pointer exit to the event triggers whose rect the pointer has left and pointer enter to those it
		/// has entered, as the engine's pointer module does over the UI that it hits; a rect lies at its
		/// transform's position, in screen pixels.
		/// </summary>
		private void processPointer() {
			Vector3 p = Input.mousePosition;
			EventTrigger.s_Triggers.RemoveAll(t => t == null);
			foreach (EventTrigger t in EventTrigger.s_Triggers.ToArray()) {
				RectTransform rt = t.transform as RectTransform;
				bool inside = rt != null && rt.rect.Contains(new Vector2(p.x - rt.position.x, p.y - rt.position.y));
				if (inside == t.pointerInside) {
					continue;
				}
				t.pointerInside = inside;
				if (inside) {
					t.OnPointerEnter(new PointerEventData(this));
				} else {
					t.OnPointerExit(new PointerEventData(this));
				}
			}
		}

		private void changeEventModule(BaseInputModule module) {
			if (_currentInputModule == module) {
				return;
			}
			if (_currentInputModule != null) {
				_currentInputModule.DeactivateModule();
			}
			if (module != null) {
				module.ActivateModule();
			}
			_currentInputModule = module;
		}

		/// <summary>Picks the module to use and lets it process this frame's input.</summary>
		private void Update() {
			if (current != this) {
				return;
			}
			processPointer();
			// The engine refreshes the list when a module is enabled or disabled; once a frame is the same.
			updateModules();
			foreach (BaseInputModule m in _modules) {
				m.UpdateModule();
			}

			bool changedModule = false;
			foreach (BaseInputModule m in _modules) {
				if (m.IsModuleSupported() && m.ShouldActivateModule()) {
					if (_currentInputModule != m) {
						changeEventModule(m);
						changedModule = true;
					}
					break;
				}
			}
			if (_currentInputModule == null) {
				foreach (BaseInputModule m in _modules) {
					if (m.IsModuleSupported()) {
						changeEventModule(m);
						changedModule = true;
						break;
					}
				}
			}
			// A disabled module stays current (the game re-enables it) but processes nothing.
			if (!changedModule && _currentInputModule != null && _currentInputModule.IsActive()) {
				_currentInputModule.Process();
			}
		}
	}

	//--------------------------------------------------------------
	/// <summary>Base of the input modules; the game's own module derives from it.</summary>
	public abstract class BaseInputModule : UIBehaviour {
		[System.NonSerialized] private EventSystem _eventSystem;
		[System.NonSerialized] private AxisEventData _axisEventData;
		[System.NonSerialized] private BaseEventData _baseEventData;

		protected EventSystem eventSystem {
			get {
				if (_eventSystem == null) {
					_eventSystem = GetComponent<EventSystem>();
				}
				return _eventSystem;
			}
		}

		public abstract void Process();

		public virtual bool IsModuleSupported() { return true; }
		public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }
		public virtual void ActivateModule() {}
		public virtual void DeactivateModule() {}
		public virtual void UpdateModule() {}

		/// <summary>Move event data for the axis input (x, y); below the dead zone the direction is None.</summary>
		protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone) {
			if (_axisEventData == null) {
				_axisEventData = new AxisEventData(eventSystem);
			}
			_axisEventData.Reset();
			_axisEventData.moveVector = new Vector2(x, y);
			_axisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
			return _axisEventData;
		}

		protected virtual BaseEventData GetBaseEventData() {
			if (_baseEventData == null) {
				_baseEventData = new BaseEventData(eventSystem);
			}
			_baseEventData.Reset();
			return _baseEventData;
		}

		protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone) {
			if (x * x + y * y < deadZone * deadZone) {
				return MoveDirection.None;
			}
			if (Mathf.Abs(x) > Mathf.Abs(y)) {
				return x > 0 ? MoveDirection.Right : MoveDirection.Left;
			}
			return y > 0 ? MoveDirection.Up : MoveDirection.Down;
		}
	}
}
