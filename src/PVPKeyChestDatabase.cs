/// <summary>
/// The key chests of an event's store, in the order they are bought.
/// </summary>
public class PVPKeyChestDatabase : SerializableDatabase<PVPKeyChestDefinition>
{
}
