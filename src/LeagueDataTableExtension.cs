/*
 * Binary search for the first entry whose scoreBorder exceeds score; the table must be sorted by
 * scoreBorder ascending.
 */
using UnityEngine;

public static class LeagueDataTableExtension
{
	// 二分探索のために
	// スコアをキーにソートされていることが前提
	public static LeagueDataTable.LeagueData findByLeagueScore(this LeagueDataTable instance, uint score)
	{
		if (instance == null)
		{
			return null;
		}
		// 参照中のデータのリストの先頭要素の添字
		int start = 0; 
		// 参照中のデータのリストの終端要素の添え字
		int end = instance.leagueDataCount;
		// 参照中のデータのリストの中央値の添字
		int i = 0;
		// 戻り値に使うデータの添字
		// 見つからなかった場合は不正値
		int d = instance.leagueDataCount;
		while (start < end)
		{
			// 添え字が若い方に寄った中央値
			i = (end - start) / 2 + start;
			LeagueDataTable.LeagueData tmp = instance.getLeagueData(i);
			if (tmp == null)
			{
				// エラー
				return null;
			}
			// Borders 100, 200, 300 and score 150: i=1 matches, so d=end=1; then i=0 fails, so
			// start=1; entry 1 is returned.
			if (tmp.scoreBorder > score)
			{
				// 今見ている値より若いスコアが探している値
				// 見ている範囲を添字が若い方半分にする
				end = i;
				// 今見ている値は条件に合致しているので戻り値を更新する			
				d = i;
			}
			else
			{
				// 今見ている値より、探しているスコアが大きい
				// 見ている範囲を添字が大きい方半分にする
				start = i + 1;
			}
		}
		// d stays at the count when no border exceeds score, e.g. score 300, giving null.
		if (d >= instance.leagueDataCount)
		{
			return null;
		}
		return instance.getLeagueData(d);
	}
}
