/// <summary>
/// The kind of a chest, as a chest definition gives it.
/// </summary>
public enum ChestType
{
    GiftBox
}
