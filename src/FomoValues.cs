/*
 * Read-only tuning values filled from serialized asset data: a cost and a duplicate cap for each
 * of the common, rare and epic rarities.
 */
using UnityEngine;

public class FomoValues : DataValues
{
	public const string	ResourcesDataFile = "Data/FomoValuesDatabase";

	[SerializeField]
	private	int				m_keyFomoCostCommon;
	[SerializeField]
	private	int				m_keyFomoCostRare;
	[SerializeField]
	private	int				m_keyFomoCostEpic;

	[SerializeField]
	private int				m_keyFomoMaxDupsCommon;
	[SerializeField]
	private int				m_keyFomoMaxDupsRare;
	[SerializeField]
	private int				m_keyFomoMaxDupsEpic;

	public int				CostCommon { get { return m_keyFomoCostCommon; } }
	public int				CostRare { get { return m_keyFomoCostRare; } }
	public int				CostEpic { get { return m_keyFomoCostEpic; } }

	/// <summary>
	/// The Max properties return the serialized duplicate caps as they are, with no bounds applied
	/// here.
	/// </summary>
	public int				MaxCommon { get { return m_keyFomoMaxDupsCommon; } }
	public int				MaxRare { get { return m_keyFomoMaxDupsRare; } }
	public int				MaxEpic { get { return m_keyFomoMaxDupsEpic; } }
}
