/// <summary>
/// Holds one reward to show: its type, a CharacterReward for card rewards, and an amount for
/// currency rewards.
/// </summary>
public struct PendingReward
{
    public PendingRewardType Type;
    public CharacterReward CharacterReward;
    public double CurrencyReward;

    public PendingReward(PendingRewardType type, CharacterReward reward, double currencyReward)
    {
        this.Type = type;
        this.CharacterReward = reward;
        this.CurrencyReward = currencyReward;
    }
}
