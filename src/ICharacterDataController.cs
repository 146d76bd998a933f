/// <summary>
/// What a character list asks of the screen that owns it: the character at an index, and the
/// change of a player's shown character.
/// </summary>
public interface ICharacterDataController
{
	/// <summary>The character at this index of the sorted list, or null.</summary>
	CharacterInfoDataTable.CharacterInfoData getCharacterData( int id );

	/// <summary>Shows this character for the player.</summary>
	void changeCharacterResource( int playerIndex, int characterIndex );
}
