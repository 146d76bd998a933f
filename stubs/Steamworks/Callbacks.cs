// Stand-in for the platform SDK's callback machinery: Callback<T>, CallResult<T> and the queue that SteamAPI.RunCallbacks empties on the calling thread.
using System.Collections.Generic;

namespace Steamworks
{
	//---------------------------------------------------------
	/// <summary>
	/// Calls its handler with every posted callback of type T.
	/// </summary>
	public sealed class Callback<T> : CallbackDispatcher.ITarget where T : struct
	{
		public delegate void DispatchDelegate(T param);

		private DispatchDelegate _func;

		public static Callback<T> Create(DispatchDelegate func)
		{
			var callback = new Callback<T> { _func = func };
			CallbackDispatcher.register(callback);
			return callback;
		}

		void CallbackDispatcher.ITarget.dispatch(object data, ulong call, bool resultPass)
		{
			if (!resultPass && data is T param) {
				_func(param);
			}
		}
	}

	//---------------------------------------------------------
	/// <summary>
	/// Calls its handler once with the answer to the call handle given to Set.
	/// </summary>
	public sealed class CallResult<T> : CallbackDispatcher.ITarget where T : struct
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private APIDispatchDelegate _func;
		private ulong _call;

		public static CallResult<T> Create(APIDispatchDelegate func = null)
		{
			var result = new CallResult<T> { _func = func };
			CallbackDispatcher.register(result);
			return result;
		}

		/// <summary>
		/// Waits for the answer to hAPICall (a later Set replaces the call waited for).
		/// </summary>
		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null) {
				_func = func;
			}
			_call = hAPICall.m_SteamAPICall;
		}

		void CallbackDispatcher.ITarget.dispatch(object data, ulong call, bool resultPass)
		{
			if (resultPass && _call != 0 && call == _call && data is T param) {
				_call = 0;
				_func?.Invoke(param, false);
			}
		}
	}

	//---------------------------------------------------------
	/// <summary>
	/// The queue of posted callbacks and the registered handlers.
	/// </summary>
	internal static class CallbackDispatcher
	{
		internal interface ITarget
		{
			void dispatch(object data, ulong call, bool resultPass);
		}

		private static readonly List<ITarget> _targets = new List<ITarget>();
		private static readonly List<(object data, ulong call)> _queue = new List<(object, ulong)>();
		private static ulong _lastCall;

		internal static void register(ITarget target) { _targets.Add(target); }

		/// <summary>
		/// A new handle for an asynchronous call.
		/// </summary>
		internal static SteamAPICall_t newCall() { return new SteamAPICall_t(++_lastCall); }

		/// <summary>
		/// Queues a callback; call is the handle that it answers (0: none).
		/// </summary>
		internal static void post(object data, ulong call = 0) { _queue.Add((data, call)); }

		/// <summary>
		/// Delivers what was queued before this call: first to the waiting CallResults, then to every
		/// Callback of the type. What the handlers post is delivered on the next run.
		/// </summary>
		internal static void run()
		{
			var items = _queue.ToArray();
			_queue.Clear();
			foreach (var item in items) {
				foreach (var target in _targets.ToArray()) {
					target.dispatch(item.data, item.call, true);
				}
				foreach (var target in _targets.ToArray()) {
					target.dispatch(item.data, item.call, false);
				}
			}
		}

		internal static void clear()
		{
			_targets.Clear();
			_queue.Clear();
		}
	}
}
