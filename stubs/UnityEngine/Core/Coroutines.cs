// Stand-in for the engine's coroutines: Coroutine, the yield instructions, AsyncOperation and their scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	//--------------------------------------------------
	// yield instructions
	//--------------------------------------------------
	public class YieldInstruction {
	}

	/// <summary>Resumes once the scaled time has passed.</summary>
	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float _seconds;

		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	/// <summary>Resumes at the end of the frame.</summary>
	public sealed class WaitForEndOfFrame : YieldInstruction {
	}

	/// <summary>A wait polled every frame through keepWaiting.</summary>
	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	/// <summary>A background operation (scene load, asset request); other stand-ins set isDone and progress.</summary>
	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	/// <summary>A running coroutine: a stack of iterators (nested IEnumerators run first) and what it waits for.</summary>
	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour _owner;
		internal readonly IEnumerator _routine;
		internal readonly string _methodName;
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal object _wait;
		internal int _waitFrame;
		internal double _waitTime;
		internal bool _done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			_owner = owner;
			_routine = routine;
			_methodName = methodName;
			_stack.Push(routine);
		}
	}

	//--------------------------------------------------
	// scheduler
	//--------------------------------------------------
	public static partial class EngineRuntime {
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();

		/// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
		internal static void advance(Coroutine co) {
			co._wait = null;
			co._waitFrame = Time.frameCount;
			while(!co._done) {
				if(co._owner._destroyed) { co._done = true; return; }
				IEnumerator top = co._stack.Peek();
				bool moved;
				try {
					moved = top.MoveNext();
				} catch(Exception e) {
					Debug.LogException(e);
					co._done = true;
					return;
				}
				if(!moved) {
					co._stack.Pop();
					if(co._stack.Count == 0) co._done = true;
					continue;
				}
				object cur = top.Current;
				if(cur is IEnumerator nested) { co._stack.Push(nested); continue; }
				if(cur is Coroutine c && c._done) continue;
				if(cur is AsyncOperation op && op.isDone) continue;
				if(cur is WaitForSeconds w) co._waitTime = Time.s_time + w._seconds;
				co._wait = cur;
				return;
			}
		}

		/// <summary>Resumes the coroutines whose wait is over; at the end of the frame only WaitForEndOfFrame ones.</summary>
		private static void resumeCoroutines(bool endOfFrame) {
			int n = s_coroutines.Count;
			for(int i = 0; i < n; i++) {
				Coroutine co = s_coroutines[i];
				if(co._done) continue;
				if(co._owner._destroyed) { co._done = true; continue; }
				if(ready(co, endOfFrame)) advance(co);
			}
		}

		private static bool ready(Coroutine co, bool endOfFrame) {
			object w = co._wait;
			if(w is WaitForEndOfFrame) return endOfFrame;
			if(endOfFrame || Time.frameCount <= co._waitFrame) return false;
			if(w is WaitForSeconds) return Time.s_time + 1e-5 >= co._waitTime;
			if(w is Coroutine c) return c._done;
			if(w is AsyncOperation op) return op.isDone;
			return true;
		}
	}
}
