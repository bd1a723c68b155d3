/*
 * Holds credit lines, each a name plus a Type flag. The name doubles as the ID, so repeated names
 * share one ID.
 */
using UnityEngine;

public class CreditsDatabase : SerializableDatabase<CreditsDefinition>
{
	public const string ResourcesDataFile = "Data/CreditsDatabase";
}

[System.Serializable]
public class CreditsDefinition : DatabaseDefinition 
{
	/// <summary>
	/// The values are bit flags and can be combined: Name | Title is 3, and NONE is zero.
	/// </summary>
	[System.Flags]
	public enum Type : uint 
	{
		NONE            = 0,

		Name			= 1 << 0,
		Title			= 1 << 1,
		Space  			= 1 << 2,
        Copyright       = 1 << 3
	}

	[SerializeField]
	private string		m_name;
	[SerializeField]
	private Type 		m_type;

	public static string[] CSVMappings = 
	{
		"m_name",
		"m_type",
	};

	public override string ID
	{ 
		get
		{
			return m_name;
		}
	}

	public string CreditsName
	{
		get
		{
			return m_name;
		}
	}
	public Type CreditsType
	{
		get
		{
			return m_type;
		}
	}
}
