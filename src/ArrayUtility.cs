/*
 * Static helpers for arrays: setRange copies one array into another at an offset and grows the
 * target when it is too short, merge joins several arrays into one while skipping null ones, and
 * cloneArray makes a shallow copy.
 */
using System;
using UnityEngine;

/// <summary>配列のユーティリティクラス.</summary>
public static class ArrayUtility
{
  /// <summary>
  /// 配列に配列を埋め直す.
  /// </summary>
  /// <param name="dst">埋め込まれる配列.</param>
  /// <param name="startIndex">始点となるインデックス.</param>
  /// <param name="src">埋め込む配列.</param>
  /// <typeparam name="T1">キャスト先の型パラメータ(基底クラス).</typeparam>
  /// <typeparam name="T2">キャスト元の型パラメータ.</typeparam>
  public static void setRange<T1, T2>(ref T1[] dst, int startIndex, T2[] src) where T2 : T1
  {
    // dst is resized only when it is null or too short to hold src starting at startIndex. A
    // longer dst keeps its length and any elements outside the written range. Example: dst length
    // 3, startIndex 2 and src length 2 give a resize to 4.
    if (dst == null || dst.Length < startIndex + src.Length)
    {
      System.Array.Resize(ref dst, startIndex + src.Length);
    }

    // キャストしつつ上書きする
    for(int i = 0; i < src.Length; ++i)
    {
      int dstIndex = i + startIndex;
      // T2 derives from T1, so each element is stored through an implicit upcast.
      dst[dstIndex] = src[i];
    }
  }
  
  /// <summary>
  /// 複数の配列を結合させた配列を作る.
  /// </summary>
  /// <param name="result">結合した結果.</param>
  /// <param name="arrays">結合する配列群.</param>
  /// <typeparam name="T">型パラメータ.</typeparam>
  public static void merge<T>(out T[] result, params T[][] arrays)
  {
    result = null;

    // 合計数を数える.
    int totalLength = 0;
    if (arrays == null || arrays.Length <= 0)
    {
      return;
    }
    for (int i = 0; i < arrays.Length; ++i)
    {
      T[] array = arrays[i];
      if (array == null)
      {
        continue;
      }
      totalLength += array.Length;
    }

    // When every input is null or empty, result stays null rather than becoming an empty array.
    if (totalLength <= 0)
    {
      return;
    }

    result = new T[totalLength];

    // 結合を作る.
    int resultIndex = 0;
    for (int i = 0; i < arrays.Length; ++i)
    {
      T[] array = arrays[i];
      if (array == null)
      {
        continue;
      }

      for (int j = 0; j < array.Length; ++j)
      {
        result[resultIndex] = array[j];
        ++resultIndex;
      }
    }
  }
  
  /// <summary>配列の浅いコピーをする.</summary>
  /// <typeparam name="T">配列要素の型.</typeparam>
  /// <param name="src">コピーする配列.</param>
  /// <returns>コピーした配列.</returns>
  public static T[] cloneArray<T>(T[] src)
  {
    // An empty source returns null, not an empty array.
    if (src == null || src.Length <= 0)
    {
      return null;
    }

    return src.Clone() as T[];
  }
} // ArrayUtility
