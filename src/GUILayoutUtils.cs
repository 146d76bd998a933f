/*
 * Immediate-mode GUILayout helpers meant to be called on each GUI pass; each takes the current
 * value and returns the edited one. They cover a fold-out popup, numeric text fields, and a toggle
 * for one bit of a Bit32. The nested selection classes hold an item array, labels built once in
 * init, the current index and an onSelected callback. Subclasses draw these as tabs, as a
 * selection grid, or as toggles with separate selected and unselected callbacks, plus a
 * single-choice toggle variant.
 */
using System;
using UnityEngine;

public static class GUILayoutUtils {
	public const int POPUP_SPACE_SIZE = 20;

	public static int popup(ref bool opened, int selectedIndex, string[] elementNames, params GUILayoutOption[] options) {
		GUILayout.BeginVertical();

		// An index past the end is clamped to the last name. The caller must keep opened between
		// calls, since the button only flips it.
		if(selectedIndex >= elementNames.Length) selectedIndex = elementNames.Length - 1;
		if(GUILayout.Button("▼" + elementNames[selectedIndex], options)) opened = !opened;

		if(opened) {
			GUILayout.BeginHorizontal();
			GUILayout.Space(POPUP_SPACE_SIZE);
			var index = GUILayout.SelectionGrid(selectedIndex, elementNames, 1);
			// Picking a different row returns the new index and closes the list; clicking the
			// current row leaves the list open.
			if(index != selectedIndex) {
				selectedIndex = index;
				opened = false;
			}
			GUILayout.EndHorizontal();
		}

		GUILayout.EndVertical();

		return selectedIndex;
	}

	public static uint uintField(uint value, params GUILayoutOption[] options) {
		//空白の場合は0にしておく
		var str = nonEmptyTextField(value.ToString(), "0");

		uint newValue = 0;
		bool parsed = uint.TryParse(str, out newValue);

		// Text that fails to parse, such as 12a, returns the previous value, so the field shows
		// that value again on the next pass.
		if(parsed) value = newValue;

		return value;
	}

	public static int intField(int value, params GUILayoutOption[] options) {
		//空白の場合は0にしておく
		var str = nonEmptyTextField(value.ToString(), "0");

		int newValue = 0;
		bool parsed = int.TryParse(str, out newValue);

		if(parsed) value = newValue;

		return value;
	}

	public static float floatField(float value, params GUILayoutOption[] options) {
		//空白の場合は0.0にしておく
		var str = nonEmptyTextField(value.ToString("F6"), "0.0");

		// The field shows six decimals and is reparsed on every call, so the returned value is
		// rounded: 0.1234567 comes back as 0.123457.
		float newValue = 0f;
		bool parsed = float.TryParse(str, out newValue);

		if(parsed) value = newValue;

		return value;
	}

	public static string nonEmptyTextField(string value, string defaultValue) {
		var str = GUILayout.TextField(value);
		if(string.IsNullOrEmpty(str)) str = defaultValue;

		return str;
	}

	public static Bit32 bit32Toggle(string label, Bit32 bitFlgs, int bit) {
		var flg = GUILayout.Toggle(bitFlgs.isUp(bit), label);
		// The toggle's state is written back on every call: up when checked, drop otherwise.
		if(flg) {
			bitFlgs.up(bit);
			return bitFlgs;
		}
		else {
			bitFlgs.drop(bit);
			return bitFlgs;
		}
	}

	#region Tab
	/// <summary>
	/// Holds the items, their labels and the selected index; subclasses draw the labels and report
	/// user picks through onSel.
	/// </summary>
	public abstract class AbstractSelection<T> {
		protected T[] _contents;
		protected string[] _labels;
		protected Action<int, T> _onSelected;
		protected int _index;
		
		protected AbstractSelection() {}
		
		public T cur {
			get {
				// No items or an out-of-range index yields default(T) instead of throwing.
				if(_contents == null || _index < 0 || _contents.Length <= _index) return default(T);
				return _contents[_index];
			}
		}

		public int cnt {
			get {
				return _contents == null ? 0 : _contents.Length;
			}
		}
		
		public virtual void init(T[] array, Func<int, T, string> getContent, Action<int, T> onSelected) {
			_onSelected = onSelected;
			// The callback is stored even when array or getContent is null, and in that case the
			// previous items and labels stay.
			if(array == null || getContent == null) return;
			
			_contents = array;
			_labels = new string[_contents.Length];
			int i = 0;
			foreach(var v in _contents) {
				_labels[i] = getContent(i, v);
				i++;
			}
			
			// The index resets to 0 without calling onSelected; the overload that takes a start
			// item does make that call.
			_index = 0;
		}
		
		public virtual void init(T[] array, Func<int, T, string> getContent, Action<int, T> onSelected, T startContent) {
			init(array, getContent, onSelected);
			var startHitIndex = Array.IndexOf<T>(array, startContent);
			// A start item that isn't in the array falls back to index 0, and onSelected fires for
			// it.
			if(startHitIndex < 0) startHitIndex = 0;
			onSel(startHitIndex);
		}

		public void onGUI(GUILayoutOption[] options = null, GUILayoutOption[] innerOptions = null) {
			if(_contents == null || _labels == null) return;
			
			onGUI(_labels, _index, options, innerOptions);
		}

		protected abstract void onGUI(string[] labels, int curIndex, GUILayoutOption[] options, GUILayoutOption[] innerOptions);
		
		protected virtual void onSel(int index) {
			// The index moves only when a callback is set, so without onSelected, picks leave the
			// index unchanged.
			if(_onSelected != null && _contents.Length > index) {
				_onSelected(index, _contents[index]);
				_index = index;
			}
		}
	}

	public class Tab<T> : AbstractSelection<T> {
		private Vector2 _scroll = Vector2.zero;

		public Tab() {
		}
		
		protected override void onGUI(string[] labels, int curIndex, GUILayoutOption[] options, GUILayoutOption[] innerOptions) {
			_scroll = GUILayout.BeginScrollView(_scroll, options);
			
			GUILayout.BeginHorizontal(options);

			int i = 0;
			foreach(var label in labels) {
				// The current tab is drawn in brackets, for example [Main], and clicking it does
				// nothing.
				if(i == curIndex) {
					GUILayout.Button("[" + label + "]", innerOptions);
				}
				else {
					if(GUILayout.Button(" " + label + " ", innerOptions)) {
						onSel(i);
					}
				}

				i++;
			}
			
			GUILayout.EndHorizontal();

			GUILayout.EndScrollView();
		}
	}


	public class SelectionList<T> : AbstractSelection<T> {
		private const int X_COUNT_MIN = 1;

		private Vector2 _pos = Vector2.zero;
		private int _xCount = X_COUNT_MIN;

		public void init(T[] array, Func<int, T, string> getContent, Action<int, T> onSelected, T startContent, int xCount) {
			init(array, getContent, onSelected, startContent);

			// xCount is the number of grid columns and is kept at 1 or more.
			_xCount = Mathf.Max(X_COUNT_MIN, xCount);
		}
		
		protected override void onGUI(string[] labels, int curIndex, GUILayoutOption[] options, GUILayoutOption[] innerOptions) {
			_pos = GUILayout.BeginScrollView(_pos, options);
			var index = GUILayout.SelectionGrid(curIndex, labels, _xCount, innerOptions);
			GUILayout.EndScrollView();

			// The grid returns the clicked index, and only a change calls onSel.
			if(index != curIndex) onSel(index);
		}
	}


	/// <summary>
	/// Keeps one flag per item so that several items can be selected; each flag change calls
	/// onSelected or onUnSelected for that item.
	/// </summary>
	public class ToggleList<T> : AbstractSelection<T> {
		protected bool[] _flgs;
		private Action<int, T> _onUnSelected;
		private Action<int, T, bool> _onUpdate;
		private Vector2 _pos = Vector2.zero;

		public bool isSelectedAll {
			get {
				// Returns false until init has created the flags.
				if(_flgs == null) return false;
				foreach(var flg in _flgs) {
					if(flg == false) return false;
				}
				return true;
			}
		}

		public void init(T[] array, Func<int, T, string> getContent, Action<int, T> onSelected, Action<int, T> onUnSelected, Action<int, T, bool> onUpdate = null, T[] startContents = null) {
			// These are stored before the base init because SingleToggleList's onSel, run for
			// start items, calls setAll, which reports unselections.
			_onUnSelected = onUnSelected;
			_onUpdate = onUpdate;

			init(array, getContent, onSelected);
			if(array == null || array.Length <= 0) return;

			_flgs = new bool[array.Length];
			for(int i = 0; i < _flgs.Length; ++i) _flgs[i] = false;
			if(startContents != null) {
				Array.ForEach(startContents, delegate(T content) {
					var hitIndex = Array.IndexOf<T>(array, content);
					// A start item that isn't found marks index 0 instead, and every start item
					// fires onSelected.
					if(hitIndex < 0) hitIndex = 0;
					_flgs[hitIndex] = true;
					onSel(hitIndex);
				});
			}
		}
		
		public void update() {
			if(_onUpdate == null) return;
			if(_contents == null) return;
			
			// onUpdate receives every item with its current flag on each call, whether or not the
			// flag changed.
			for(int i = 0; i < _contents.Length; ++i) _onUpdate(i, _contents[i], _flgs[i]);
		}
		
		public void set(T content, bool select) {
			if(_contents == null) return;
			var index = Array.IndexOf<T>(_contents, content);
			if(index < 0 || index >= _contents.Length) return;
			
			// Unlike setAll and the toggles, this changes the flag without calling onSelected or
			// onUnSelected.
			_flgs[index] = select;
		}

		public void setAll(bool select) {
			if(_flgs == null) return;
			for(var i = 0; i < _flgs.Length; i++) {
				// Only flags that actually change fire a callback.
				if(_flgs[i] != select) {
					_flgs[i] = select;
					if(select) onSel(i);
					else       onUnSel(i);
				}
			}
		}

		protected override void onGUI(string[] labels, int curIndex, GUILayoutOption[] options, GUILayoutOption[] innerOptions) {
			_pos = GUILayout.BeginScrollView(_pos, options);
			int i = 0;

			foreach(var label in labels) {
				// Labels beyond the flag count are not drawn.
				if(_flgs.Length <= i) break;

				var preFlg = _flgs[i];
				var flg = GUILayout.Toggle(preFlg, label, innerOptions);
				if(flg != preFlg) {
					_flgs[i] = flg;
					if(flg) onSel(i);
					else onUnSel(i);
				}

				i++;
			}

			GUILayout.EndScrollView();
		}

		private void onUnSel(int index) {
			if(_contents == null) return;
			if(_onUnSelected != null) {
				_onUnSelected(index, _contents[index]);
			}
		}
	}

	public class SingleToggleList<T> : ToggleList<T> {
		protected override void onSel(int index) {
			// Clearing first fires onUnSelected for every set flag, including one just switched on
			// in onGUI; then only this index is set, so at most one flag stays set.
			setAll(false);

			_flgs[index] = true;
			if(_onSelected != null && _contents.Length > index) {
				_onSelected(index, _contents[index]);
				_index = index;
			}
		}
	}
	#endregion
}
