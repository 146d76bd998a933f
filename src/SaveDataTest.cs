/**
@file	SaveDataTest.cs
@date	2018/02/07
@brief	セーブデータのテスト
*/
//---------------------------------------------------------------------------

using UnityEngine;

using static GUILayoutUtils;

//---------------------------------------------------------------------------
/**
 * @brief セーブデータのテスト
 */
public class SaveDataTest : SceneBase
{
}
