/// <summary>
/// Tap damage by room level.
/// </summary>
public class TapDamageDatabase : SerializableDatabase<TapDamageDefinition>
{
}
