using System;
using System.Runtime.InteropServices;

/// <summary>
/// Eight bytes held in the struct itself, so a network packet that contains it keeps a
/// fixed size and copies by value. Indexes run 0 to 7; others throw as an array's would.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct FixedArrayByte8 {
	private const int LENGTH = 8;

	private fixed byte _values[LENGTH];

	public int Length {
		get {
			return LENGTH;
		}
	}

	public byte this[int index] {
		get {
			checkIndex(index);
			return _values[index];
		}
		set {
			checkIndex(index);
			_values[index] = value;
		}
	}

	public bool isValidIndex(int index) {
		return 0 <= index && index < LENGTH;
	}

	/// <summary>
	/// Writes value into every element.
	/// </summary>
	public void setAll(byte value) {
		for (int i = 0; i < LENGTH; ++i) {
			_values[i] = value;
		}
	}

	/// <summary>
	/// The first index holding value, or -1.
	/// </summary>
	public int findIndex(byte value) {
		for (int i = 0; i < LENGTH; ++i) {
			if (_values[i] == value) {
				return i;
			}
		}
		return -1;
	}

	public void copyFrom(FixedArrayByte8 src) {
		for (int i = 0; i < LENGTH; ++i) {
			_values[i] = src._values[i];
		}
	}

	private static void checkIndex(int index) {
		if (index < 0 || index >= LENGTH) {
			throw new IndexOutOfRangeException();
		}
	}
}
