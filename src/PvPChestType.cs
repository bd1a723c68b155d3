/// <summary>
/// The two PvP star chests: attack stars fill one, defence stars the other.
/// </summary>
public enum PvPChestType
{
    Attack,
    Defense
}
