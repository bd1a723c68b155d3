/// <summary>
/// One monster, trap or spell card a reward gives, by its id: the duplicates it brings, and the
/// level it is raised to (a chest's Purchase reward brings no levels).
/// </summary>
public class CharacterReward
{
    /// <summary>
    /// Purchase comes first, so a reward rolled from a chest's table is a Purchase one; an inbox
    /// message names its type (Add or Set) as text.
    /// </summary>
    public enum RewardType
    {
        Purchase,
        Add,
        Set
    }

    public string ID;
    public int Duplicates;
    public int Levels;
    public RewardType Type;

    public CharacterReward(string id)
    {
        ID = id;
    }
}
