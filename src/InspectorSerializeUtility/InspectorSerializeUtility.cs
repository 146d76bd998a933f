/*
 * Serializable wrappers around an array and around a key/value pair, with fields marked
 * SerializeField so that Unity stores them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace InspectorSerializeUtility
{
	[Serializable]
	public class AbstractArray<T> {
		[SerializeField] private T[] _array;

		public AbstractArray() {
		}

		public T[] array { get { return _array; } }
		/// <summary>
		/// length and the indexer expect the array to exist, and resize is what first creates it.
		/// </summary>
		public int length { get { return _array.Length; } }

		public T this[int i] {
			get {
				return _array[i];
			}
			set {
				_array[i] = value;
			}
		}
		
		public void resize(int size) {
			//初期化されていない状態だった場合は、普通に生成する
			if(_array == null) {
				_array = new T[size];
				return;
			}
			
			//大きさが変わらない場合は、初期化の必要はないのでスルー
			if(_array.Length == size) return;
			
			// Resizing copies the overlapping prefix: growing from 3 to 5 keeps all three and adds
			// two default values, and shrinking from 5 to 3 drops the last two.
			var newArray = new T[size];
			for(int i = 0; i < _array.Length && i < newArray.Length; ++i) {
				newArray[i] = _array[i];
			}
			
			_array = newArray;
		}
		
		//範囲外に触れたかの確認
		public bool isValidIndex(int index) {
			if(_array == null) return false;
			return _array.isValidIndex(index);
		}
	}

	[Serializable]
	public class AbstractKeyValuePair<KEY, VALUE> {
		[SerializeField] private KEY _key;
		[SerializeField] private VALUE _value;

		public AbstractKeyValuePair() {
		}

		public KEY key {
			get { return _key; }
			set { _key = value; }
		}

		public VALUE value {
			get { return _value; }
			set { _value = value; }
		}

		/// <summary>
		/// The explicit conversion copies both fields into a new KeyValuePair, and a null pair
		/// throws when its fields are read.
		/// </summary>
		public static explicit operator KeyValuePair<KEY, VALUE>(AbstractKeyValuePair<KEY, VALUE> pair) {
			return new KeyValuePair<KEY, VALUE>(pair._key, pair._value);
		}
	}
}
