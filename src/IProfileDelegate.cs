/// <summary>
/// Saves and loads its state through KeyValueStorage when Profile asks.
/// </summary>
public interface IProfileDelegate
{
    void SaveProfile();
    void LoadProfile();
    void PostLoadProfile();
}
