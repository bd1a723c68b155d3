/// <summary>
/// How rare a monster, trap or spell card is. Common to Epic are the tiers (ordered, so loops run
/// from Common to MAX); None marks a reward row that names its collectable by id instead.
/// </summary>
public enum Rarity
{
	Common,
	Rare,
	Epic,
	MAX,
	None
}
