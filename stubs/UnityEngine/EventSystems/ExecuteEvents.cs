// Stand-in for the engine's event data, handler interfaces and ExecuteEvents: events are sent to the components of an object that implement a handler.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
	public enum MoveDirection {
		Left = 0,
		Up = 1,
		Right = 2,
		Down = 3,
		None = 4
	}

	//--------------------------------------------------------------
	public class BaseEventData {
		private readonly EventSystem _eventSystem;

		public BaseEventData(EventSystem eventSystem) {
			_eventSystem = eventSystem;
		}

		public bool used { get; private set; }
		public void Use() { used = true; }
		public void Reset() { used = false; }

		/// <summary>Setting it selects the object in the event system.</summary>
		public GameObject selectedObject {
			get { return _eventSystem.currentSelectedGameObject; }
			set { _eventSystem.SetSelectedGameObject(value, this); }
		}
	}

	public class AxisEventData : BaseEventData {
		public AxisEventData(EventSystem eventSystem) : base(eventSystem) {
			moveVector = Vector2.zero;
			moveDir = MoveDirection.None;
		}

		public Vector2 moveVector { get; set; }
		public MoveDirection moveDir { get; set; }
	}

	public class PointerEventData : BaseEventData {
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) {}
	}

	//--------------------------------------------------------------
	public interface IEventSystemHandler {}
	public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
	public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	//--------------------------------------------------------------
	public static class ExecuteEvents {
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IMoveHandler> moveHandler { get; } = (h, d) => h.OnMove((AxisEventData)d);
		public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
		public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);
		public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
		public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

		/// <summary>The components of target that handle T: enabled behaviours and other components.</summary>
		private static List<T> getHandlers<T>(GameObject target) where T : IEventSystemHandler {
			var handlers = new List<T>();
			// Unity also finds no handlers when the target is inactive in the hierarchy; here
			// non-Behaviour components of an inactive object still get the event.
			if (target == null) {
				return handlers;
			}
			foreach (Component c in target.GetComponents<Component>()) {
				if (!(c is T handler)) {
					continue;
				}
				Behaviour b = c as Behaviour;
				if (b != null && !b.isActiveAndEnabled) {
					continue;
				}
				handlers.Add(handler);
			}
			return handlers;
		}

		/// <summary>Calls functor on every handler of T on target; false when there is none.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
			List<T> handlers = getHandlers<T>(target);
			foreach (T h in handlers) {
				// A handler that throws stops this loop and the exception reaches the caller,
				// while Unity's ExecuteEvents.Execute catches it, logs it with Debug.LogException
				// and goes on to the next handler.
				functor(h, eventData);
			}
			return handlers.Count > 0;
		}
	}
}
