/// <summary>
/// Every present a courier can carry (Data/PresentDatabase).
/// </summary>
public class PresentDatabase : Database<PresentDefinition>
{
}
