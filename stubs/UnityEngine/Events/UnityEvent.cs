// Stand-in for the engine's UnityEvent family: delegates and events that hold runtime listeners.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	//--------------------------------------------------------------
	/// <summary>
	/// Listener list shared by the event types; Invoke calls a snapshot of it. The listeners are
	/// kept outside the event's fields, so a copy made by Instantiate starts without them, as in the
	/// engine (runtime listeners are not serialized).
	/// </summary>
	public abstract class UnityEventBase {
		private static readonly ConditionalWeakTable<UnityEventBase, List<System.Delegate>> s_Calls = new ConditionalWeakTable<UnityEventBase, List<System.Delegate>>();

		protected void addCall(System.Delegate call) { s_Calls.GetOrCreateValue(this).Add(call); }
		protected System.Delegate[] snapshot() { return s_Calls.GetOrCreateValue(this).ToArray(); }
	}

	//--------------------------------------------------------------
	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) { addCall(call); }

		public void Invoke() {
			foreach (System.Delegate d in snapshot()) {
				((UnityAction)d)();
			}
		}
	}

	//--------------------------------------------------------------
	public class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) { addCall(call); }

		public void Invoke(T0 arg0) {
			foreach (System.Delegate d in snapshot()) {
				((UnityAction<T0>)d)(arg0);
			}
		}
	}
}
