/*
 * Adds findByLeagueScore to the league table. It binary-searches the rows for the first one whose
 * scoreUpperLimit is greater than a given score.
 */
using UnityEngine;


public static class GPLeagueDataTableExtension
{
	/// <summary>
	/// Correct only when the rows are in ascending order of scoreUpperLimit. A null table, an empty
	/// table, or a null row met while probing gives null.
	/// </summary>
	public static GPLeagueDataTable.GPLeagueData findByLeagueScore(this GPLeagueDataTable instance, uint score )
	{
		// nullの時
		if(instance == null)
		{
			return null;
		}

		// 二分探査を使って、対象を探す
		int lowIndex = 0;
		int hightIndex = instance.gpLeagueDataCount;

		int divIndex = 0;

		int targetIndex = instance.gpLeagueDataCount;

		// With limits 100, 300, 600 and score 250, probe 1 passes (300 > 250), which sets the high
		// bound and the target to 1. Probe 0 then fails, and row 1 is returned. With score 600
		// every probe fails, the target stays at 3, past the last row, and the result is null.
		while(lowIndex < hightIndex)
		{
			// 中間位置
			divIndex = ((hightIndex - lowIndex) / 2) + lowIndex;

			GPLeagueDataTable.GPLeagueData tempData = instance.getGPLeagueData(divIndex);

			if(tempData == null)
			{
				return null;
			}

			// スコア上限がスコアより大きい場合
			if((uint)tempData.scoreUpperLimit > score)
			{
				// 今の所を終端にして、ターゲット位置を更新
				hightIndex = divIndex;
				targetIndex = divIndex;
			}
			else
			{
				// ターゲット位置は更新しない
				lowIndex = divIndex + 1;
			}
		}

		// indexがオーバーしていた場合
		if(targetIndex >= instance.gpLeagueDataCount)
		{
			return null;
		}

		return instance.getGPLeagueData(targetIndex);
	}
}
