/// <summary>
/// The locations by index, named as the string table names them (LOCATION_n_NAME).
/// </summary>
public enum EnvironmentIndex
{
	Crypt,
	Catacombs
}
