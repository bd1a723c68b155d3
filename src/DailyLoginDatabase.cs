using System.Collections.Generic;

/// <summary>
/// The daily login calendars; each cycle type runs through its own in table order.
/// </summary>
public class DailyLoginDatabase : SerializableDatabase<DailyLoginDefinition>
{
	/// <summary>
	/// The calendars of a cycle type in table order, or null when the type has none.
	/// </summary>
	public List<DailyLoginDefinition> GetDefinitionsOfType(string type)
	{
		var definitions = m_definitions.FindAll(definition => definition.Type == type);
		return definitions.Count > 0 ? definitions : null;
	}
}
