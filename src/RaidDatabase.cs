using System.Collections.Generic;

/// <summary>
/// The audits of every location (Data/RaidDatabase).
/// </summary>
public class RaidDatabase : SerializableDatabase<RaidDefinition>
{
	public const string ResourcesDataFile = "Data/RaidDatabase";

	/// <summary>
	/// The legs of a location's audit series, in table order.
	/// </summary>
	public List<RaidDefinition> GetLegsForLocation(int locationIndex)
	{
		return m_definitions.FindAll(d => d.LocationIndex == locationIndex);
	}
}
