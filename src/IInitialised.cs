/// <summary>
/// Set up once every manager has loaded its data and profile.
/// </summary>
public interface IInitialised
{
    void Initialise();
}
