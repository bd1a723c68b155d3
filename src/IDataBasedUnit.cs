/// <summary>
/// Marks a unit whose stats come from data tables (its definition and level rows) rather than
/// from the scene.
/// </summary>
public interface IDataBasedUnit
{
}
