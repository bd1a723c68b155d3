/// <summary>
/// Tap damage in the player's own dungeon, one row per room level.
/// </summary>
public class TapDamageDatabase : SerializableDatabase<TapDamageDefinition>
{
}
