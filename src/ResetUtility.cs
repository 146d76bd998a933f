using UnityEngine;
using System;
using UnityEngine.SceneManagement;

/// <summary>
/// Helpers for starting a reset and destroying data table assets.
/// </summary>
public static class ResetUtility{

 /// <summary>
 /// リセット開始
 /// </summary>
 public static void resetStart()
 {
  // Hands control to the "Reset" scene, whose ResetScene does the teardown.
  UnityEngine.SceneManagement.SceneManager.LoadScene("Reset");
 }

 /// <summary>
 /// データ削除
 /// </summary>
 /// <typeparam name="T">データテーブルの型</typeparam>
 /// <param name="obj">削除対象データ</param>
 public static void destroy<T>(ref T obj) where T : AbstractExcelData<T>
 {
  if (obj == null)
  {
   return;
  }
  UnityEngine.Object.DestroyImmediate(obj);
  // Clears the caller's reference so a destroyed object is not used again.
  obj = default(T);
 }


 /// <summary>
 /// 配列データ削除
 /// </summary>
 /// <typeparam name="T">データテーブルの型</typeparam>
 /// <param name="objs">削除対象データ</param>
 public static void destroy<T>(ref T[] objs) where T : AbstractExcelData<T>
 {
  if (objs == null)
  {
   return;
  }

  for (int i = 0; i < objs.Length; i++)
  {
   destroy<T>(ref objs[i]);
  }

  // Elements are destroyed and nulled first, then the array itself is dropped; null entries are
  // skipped.
  objs = null;
 }

}
