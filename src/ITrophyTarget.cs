/// <summary>
/// Where the trophy manager records trophies: the platform's achievements, or memory only.
/// </summary>
public interface ITrophyTarget
{
	void Init();

	/// <summary>Reports the progress of this trophy.</summary>
	void Update( TrophyManager.Trophy trophy );

	void Unlock( TrophyManager.Trophy trophy );

	bool IsUnlocked( TrophyManager.Trophy trophy );

	/// <summary>Writes the recorded stats out.</summary>
	void StoreStats();
}
