// Stand-in for the engine's EventTrigger: a component that runs the callbacks set for the UI events sent to its object, and for the pointer entering or leaving its rect.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems {
	public enum EventTriggerType {
		PointerEnter = 0,
		PointerExit = 1,
		Select = 9,
		Deselect = 10,
		Move = 11,
		Submit = 15,
		Cancel = 16
	}

	//--------------------------------------------------------------
	/// <summary>Runs, for each event sent to its object, the callbacks of the entries of that event's type.</summary>
	public class EventTrigger : MonoBehaviour, ISelectHandler, IDeselectHandler, IMoveHandler, ISubmitHandler, ICancelHandler {
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData> {}

		[Serializable]
		public class Entry {
			public EventTriggerType eventID = EventTriggerType.Select;
			public TriggerEvent callback = new TriggerEvent();
		}

		[SerializeField] private List<Entry> m_Delegates = new List<Entry>();

		public List<Entry> triggers { get { return m_Delegates; } set { m_Delegates = value; } }

		/// <summary>The enabled triggers, which the event system sends the pointer's enter and exit to.</summary>
		internal static readonly List<EventTrigger> s_Triggers = new List<EventTrigger>();
		[NonSerialized] internal bool pointerInside;

		private void OnEnable() { s_Triggers.Add(this); }
		private void OnDisable() { s_Triggers.Remove(this); pointerInside = false; }

		private void execute(EventTriggerType id, BaseEventData eventData) {
			foreach (Entry e in m_Delegates.ToArray()) {
				if (e.eventID == id && e.callback != null) {
					e.callback.Invoke(eventData);
				}
			}
		}

		public virtual void OnPointerEnter(PointerEventData eventData) { execute(EventTriggerType.PointerEnter, eventData); }
		public virtual void OnPointerExit(PointerEventData eventData) { execute(EventTriggerType.PointerExit, eventData); }
		public virtual void OnSelect(BaseEventData eventData) { execute(EventTriggerType.Select, eventData); }
		public virtual void OnDeselect(BaseEventData eventData) { execute(EventTriggerType.Deselect, eventData); }
		public virtual void OnMove(AxisEventData eventData) { execute(EventTriggerType.Move, eventData); }
		public virtual void OnSubmit(BaseEventData eventData) { execute(EventTriggerType.Submit, eventData); }
		public virtual void OnCancel(BaseEventData eventData) { execute(EventTriggerType.Cancel, eventData); }
	}
}
