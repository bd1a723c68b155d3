/// <summary>
/// The trophy of a location by its lowest room rarity: one row per rarity, in rarity order, each
/// with the multiplier the trophy gives the location's output.
/// </summary>
public class LocationRarityDatabase : Database<LocationRarityDefinition>
{
}
