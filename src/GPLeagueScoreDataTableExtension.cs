/*
 * Finds a league score row by average difference with a linear scan over the table's rows.
 */
using UnityEngine;

/** 
 * GPLeagueScoreDataTableクラスの拡張.
 * 主に検索が複雑になるものを拡張メソッドとして定義する.
 */
public static class GPLeagueScoreDataTableExtension {
    #region Functions
    /// <summary>
    /// Returns the first row in array order whose averageDiff is at least the given value; with
    /// rows 0, 100, 200 in that order, 150 yields the 200 row and 250 yields null.
    /// </summary>
    public static GPLeagueScoreDataTable.GPLeagueScoreData findByLeaguePointAverageDiff(this GPLeagueScoreDataTable instance, int leaguePointAverageDiff) {
        if(instance == null) {
			return null;
		}
		for(int i=0; i<instance.gpLeagueScoreDataCount; i++) {
			GPLeagueScoreDataTable.GPLeagueScoreData data = instance.getGPLeagueScoreData(i);
			if(data == null) {
				continue;
			}
			if(!(leaguePointAverageDiff <= data.averageDiff)) {
				continue;
			}

			return data;	// 該当部分を導出.
		}

		// 指定部分が見つからな負い場合はnullを返す.
		return null;
    }
    #endregion  // Functions
}
