/// <summary>
/// How the chest info popup shows a chest: for information only, or with a button that buys it.
/// </summary>
public enum ChestInfoDisplayType
{
    InfoOnly,
    Purchase
}
