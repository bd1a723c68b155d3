/// <summary>
/// A monster, trap or spell card the player collects: unlocked, then owned, then levelled with
/// duplicates.
/// </summary>
public interface ICollectable
{
	string Id { get; }
	Rarity Rarity { get; }
	int Level { get; }
	int Duplicates { get; }
	bool IsUnlocked { get; }
	bool IsOwned { get; }
	bool IsLimitedEdition { get; }

	bool IsLevelMaxed();
	int DuplicatesRequiredForNextLevel();
	int CalculateTotalDuplicatesAcquired();
	void Adopt();
	void AddDuplicates(int quantity);
	void SetLevel(int level);
}
