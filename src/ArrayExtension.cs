using System;
using UnityEngine;


public static partial class ArrayExtension
{
	/// <summary>
	/// Determines whether the index is valid for the specified array.
	/// </summary>
	/// <returns><c>true</c> if this instance is valid index the specified array index; otherwise, <c>false</c>.</returns>
	/// <param name="array">Array.</param>
	/// <param name="index">Index.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static bool isValidIndex<T>( this T[] array, int index )
	{
		if( array == null )
		{
			return false;
		}
		// A null array or a negative index gives false.
		return index < array.Length && index >= 0;
	}

	/// <summary>
	/// Determines whether the index is valid for the specified array.
	/// </summary>
	/// <returns><c>true</c> if this instance is valid index the specified array index; otherwise, <c>false</c>.</returns>
	/// <param name="array">Array.</param>
	/// <param name="index">Index.</param>
	public static bool isValidIndex( this Array array, int index )
	{
		if( array == null )
		{
			return false;
		}
		return index < array.Length && index >= 0;
	}

	/// <summary>
	/// Swaps the specified a and b.
	/// </summary>
	/// <returns><c>true</c>, if swap was successful, <c>false</c> if failed. <c>false</c> is returned when an index is out of range</returns>
	/// <param name="array">Array.</param>
	/// <param name="a">The first index.</param>
	/// <param name="b">The second index.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static bool swap<T>( this T[] array, int a, int b )
	{
		if( array == null )
		{
			return false;
		}

		// Equal a and b are allowed and leave the array unchanged.
		if( !array.isValidIndex( a ) || !array.isValidIndex( b ) )
		{
			return false;
		}

		T tmp = array[ a ];
		array[ a ] = array[ b ];
		array[ b ] = tmp;

		return true;
	}

	/// <summary>
	/// Inserts the value at an arbitrary index.
	/// Puts value at index and shifts the others back. The last element is dropped.
	/// </summary>
	/// <returns><c>true</c>, if insert was successful, <c>false</c> if failed. <c>false</c> is returned when the index is out of range</returns>
	/// <param name="array">Array.</param>
	/// <param name="index">Index.</param>
	/// <param name="value">Value.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static bool insert<T>( this T[] array, int index, T value )
	{
		if( array == null )
		{
			return false;
		}

		if( !array.isValidIndex( index ) )
		{
			return false;
		}

		// push elements
		for( int i=array.Length-2; i>=index; --i )
		{
			// Copies from the back so nothing is overwritten before it moves. [1,2,3] with
			// insert(0, 9) becomes [9,1,2]. Index Length-1 only replaces the last element.
			array[ i+1 ] = array[ i ];
		}

		// put value
		array[ index ] = value;

		return true;
	}

	/// <summary>
	/// Matches by reference identity, not Equals; a null value matches the first null element.
	/// </summary>
	public static bool isExist<T>( this T[] array, T value ) where T : class
	{
		if( array == null )
		{
			return false;
		}
		for( int i=0; i<array.Length; ++i )
		{
			if( (object)array[i] == (object)value ) return true;
		}
		return false;
	}

	/// <summary>
	/// Only the first size elements are searched; size must not exceed array.Length or indexing
	/// throws.
	/// </summary>
	public static bool isExist<T>( this T[] array, T value, int size ) where T : class
	{
		if( array == null )
		{
			return false;
		}
		for( int i=0; i<size; ++i )
		{
			if( (object)array[i] == (object)value ) return true;
		}
		return false;
	}

	/// <summary>
	/// Matches when CompareTo returns 0. value is passed by ref but only read.
	/// </summary>
	public static bool isExist<T>( this T[] array, ref T value ) where T : struct, IComparable
	{
		if( array == null )
		{
			return false;
		}
		for( int i=0; i<array.Length; ++i )
		{
			if( array[i].CompareTo( value ) == 0 ) return true;
		}
		return false;
	}

	/// <summary>
	/// Same size rule as the reference-type overload.
	/// </summary>
	public static bool isExist<T>( this T[] array, ref T value, int size ) where T : struct, IComparable
	{
		if( array == null )
		{
			return false;
		}
		for( int i=0; i<size; ++i )
		{
			if( array[i].CompareTo( value ) == 0 ) return true;
		}
		return false;
	}
}
