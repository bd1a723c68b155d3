using UnityEngine;

/// <summary>
/// Keeps the character side's data tables; for now the spell and spell effect tables that every
/// spell is made from.
/// </summary>
public class CharacterManager : MonoBehaviour, IDataLoadable
{
	private SpellDatabase m_spellDatabase;
	private SpellEffectDatabase m_spellEffectDatabase;

	public SpellDatabase SpellDatabase { get { return m_spellDatabase; } }
	public SpellEffectDatabase SpellEffectDatabase { get { return m_spellEffectDatabase; } }

	public void LoadData(IDataLoader loader)
	{
		loader.Load(SpellDatabase.ResourcesDataFile, ref m_spellDatabase);
		loader.Load(SpellEffectDatabase.ResourcesDataFile, ref m_spellEffectDatabase);
	}
}
