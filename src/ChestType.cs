/// <summary>
/// The kind of a chest, as a chest definition gives it.
/// </summary>
public enum ChestType
{
    /// <summary>No chest: a summary shows no chest row.</summary>
    Null,
    GiftBox
}
