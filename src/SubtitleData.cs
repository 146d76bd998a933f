/*
 * Asset that holds an ordered list of subtitle entries. Each entry carries start and end times, a
 * localization key for the speaker and the text itself, all read-only at runtime.
 */
using UnityEngine;
using System;



// 字幕データクラス.
public class SubtitleData : ScriptableObject
{
	// メンバ定数の定義.


	// メンバ変数の宣言.
	[SerializeField]
	private Subtitle[] _subtitles;	// 字幕情報の配列.


	// プロパティの宣言.

	// 字幕情報の配列プロパティ.
	public Subtitle[] subtitles
	{
		// Returns the serialized array itself, not a copy, and it may be null if the asset was
		// never filled.
		get
		{
			return _subtitles;
		}
	}


	//============================================================
	// 内部クラスの定義.
	//============================================================

	// 字幕情報を扱うクラス
	[Serializable]
	public class Subtitle
	{
		// メンバ変数の宣言.
		[SerializeField]
		private float _startTime;		// 字幕表示開始時刻.

		/// <summary>
		/// No check is made that the end time is later than the start time.
		/// </summary>
		[SerializeField]
		private float _endTime;			// 字幕表示終了時刻.

		/// <summary>
		/// Defaults to an empty string rather than null when not set.
		/// </summary>
		[SerializeField]
		private string _speakerLocaleKey = string.Empty;	// 発言者のローカライズ辞書キー.

		[SerializeField]
		private string _subtitle = string.Empty;			// 字幕テキスト.


		// プロパティの宣言.

		public float startTime
		{
			get
			{
				return _startTime;
			}
		}

		public float endTime
		{
			get
			{
				return _endTime;
			}
		}

		public string speakerLocaleKey
		{
			get
			{
				return _speakerLocaleKey;
			}
		}

		public string subtitle
		{
			get
			{
				return _subtitle;
			}
		}
	}
}
