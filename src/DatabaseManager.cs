/*
 * Loads the tap damage database and the PVP raid values and exposes them through a single shared
 * instance.
 */
using UnityEngine;

public class DatabaseManager : SingletonInstance<DatabaseManager>, IDataLoadable
{
	private TapDamageDatabase m_tapDamageDatabase;
	private PVPRaidValues m_pvpRaidValues;

	public TapDamageDatabase TapDamageDatabase
	{
		get{ return m_tapDamageDatabase; }
	}

	public PVPRaidValues PVPRaidValues
	{
		get{ return m_pvpRaidValues; }
	}

	/// <summary>
	/// Both properties return null until this runs. It fills each field by ref from its resource
	/// path.
	/// </summary>
	public void LoadData (IDataLoader loader)
	{
		loader.Load ("Data/TapDamageDatabase", ref m_tapDamageDatabase);
		loader.Load ("Data/PVPRaidValuesDatabase", ref m_pvpRaidValues);
	}
}
