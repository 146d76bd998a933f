/*
 * Runs one long-lived coroutine that idles until work is set, steps through that enumerator, and
 * then clears it and waits again. setWork can swap work at any time, and _dirty records a swap
 * made during a run so the new work isn't erased when the old one ends.
 */
using System.Collections;
using UnityEngine;

public class CoroutineWorker {
	private IEnumerator _work;
	private Coroutine _coroutine;
	private bool _dirty;

	public CoroutineWorker() {
	}
	
	public bool isEmpty {
		get {
			return _work == null;
		}
	}
	
	public void start(MonoBehaviour invoker) {
		stop(invoker);
		_coroutine = invoker.StartCoroutine(calc());
	}
	
	/// <summary>
	/// The loop starts before the work is set and picks the work up at its next idle check.
	/// </summary>
	public void start(MonoBehaviour invoker, IEnumerator w) {
		start(invoker);
		setWork(w);
	}
	
	public void stop(MonoBehaviour invoker) {
		if(invoker == null || _coroutine == null) return;
		invoker.StopCoroutine(_coroutine);
		_coroutine = null;
	}
	
	public void setWork(IEnumerator w) {
		_work = w;
		_dirty = true;
	}

	private IEnumerator calc() {
		while(true) {
			while(_work == null) yield return null;
			
			_dirty = false;
			while(_work.MoveNext()) yield return _work.Current;
			// If setWork ran during the loop, the new work is kept here and cleared on a later
			// pass once it reports no more steps.
			if(_dirty == false) _work = null;
		}
	}
}
