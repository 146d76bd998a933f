//------------------------------------------------------
/// <summary>
/// Grand-prix league definitions.
/// </summary>
public static class GPLeagueTypedef
{
	/// <summary>
	/// League, from lowest to highest: a higher league has a greater value.
	/// </summary>
	public enum TYPE
	{
		STAR_B		= 0,
		STAR_A,
		MOON_B,
		MOON_A,
		PLANET_B,
		PLANET_A,
		NEBULA_B,
		NEBULA_A,
		GALAXY_B,
		GALAXY_A,
		UNIVERSE_B,
		UNIVERSE_A,
	}
}
