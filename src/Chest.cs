/// <summary>
/// A chest made from its definition in the chest table.
/// </summary>
public class Chest
{
    public Chest(ChestDefinition definition)
    {
        Definition = definition;
    }

    public ChestDefinition Definition { get; private set; }
}
