/// <summary>
/// A chest that no table row makes: its contents are given (an inbox claim's currencies,
/// chests and collectables together), under a definition of its own for the type, id and mode.
/// </summary>
public class FakeChest : Chest
{
    private class FakeChestDefinition : ChestDefinition
    {
        public FakeChestDefinition(ChestType type, string id, ChestMode mode)
        {
            m_chestId = id;
            m_type = type;
            m_chestMode = mode;
        }
    }

    public FakeChest(ChestType type, string id, ChestMode mode)
        : base(new FakeChestDefinition(type, id, mode))
    {
    }

    public FakeChest(RewardContent content, EconomyTracking.Context context, ChestType type, string id, ChestMode mode)
        : this(type, id, mode)
    {
        AddContent(content, context);
    }
}
