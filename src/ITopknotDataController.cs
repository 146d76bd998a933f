/// <summary>
/// What a topknot list asks of the screen that owns it: topknot data by id or by index over all
/// topknots, and the change of a player's shown topknot.
/// </summary>
public interface ITopknotDataController
{
	/// <summary>The topknot of this id, or null.</summary>
	TopKnotInfoDataTable.TopKnotInfoData getTopKnotData( CharacterDataManager.TopKnotID topKnotId );

	/// <summary>The topknot at this index over all topknots, or null.</summary>
	TopKnotInfoDataTable.TopKnotInfoData getTopKnotDataByTotalIndex( int totalTopKnotIndex );

	/// <summary>Shows this topknot for the player.</summary>
	void changeTopKnotResource( int playerIndex, CharacterDataManager.TopKnotID topKnotId );
}
