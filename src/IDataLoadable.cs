/// <summary>
/// Loads its tables through the IDataLoader that App hands out.
/// </summary>
public interface IDataLoadable
{
    void LoadData(IDataLoader loader);
}
