/**
@file	SaveDataTest.cs
@date	2018/02/07
@brief	セーブデータのテスト
*/
//---------------------------------------------------------------------------

using UnityEngine;

using GUILayoutUtils;

//---------------------------------------------------------------------------
/**
 * @brief セーブデータのテスト
 */
public class SaveDataTest : SceneBase
{
}
