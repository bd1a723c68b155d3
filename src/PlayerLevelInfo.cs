/*
 * Represents one entry of the level table: it wraps its definition and owns a spell built from the
 * definition's spell ID, with itself as the caster. Activate, UpdateTime and Deactivate forward to
 * that spell.
 */
using UnityEngine;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Assets.Scripts.Spells;




public sealed class PlayerLevelInfo : NonCharacterCaster
{
	private ISpell m_spell;
	private PlayerLevelDefinition m_definition;
	private string m_spellProfileKey;

	public PlayerLevelInfo(PlayerLevelDefinition definition)
	{
		m_definition = definition;
		m_spell = SpellFactory.CreateFromDefinitionID(this, definition.SpellID);

		// Combining both IDs gives each entry's spell its own storage dictionary.
		m_spellProfileKey = string.Format("PL-{0}_s{1}", definition.ID, definition.SpellID);
	}

	public int RequiredLevel { get { return m_definition.PlayerLevel; } }
	public int NextLevelCost { get { return m_definition.NextLevelCost; } }
	public string SpellID { get { return m_definition.SpellID; } }
	public ISpell Spell
	{
		get { return m_spell; }
	}
	public override int Level
	{
		get { return m_definition.SpellLevel; }
	}

	public void Activate()
	{
		m_spell.OnTimer();
	}


	public void UpdateTime(double deltaTime)
	{
		m_spell.UpdateTime(deltaTime);
	}

	public void Deactivate()
	{
		m_spell.StopAllEffects();
	}

	public void SaveProfile()
	{
		// Spells that report they can't save write nothing at all.
		if (m_spell.CanSaveProfile())
		{
			var profileData = KeyValueStorage.GrabDictionary(m_spellProfileKey);
			profileData.BulkClear();
			m_spell.SaveProfile(profileData);
			profileData.FinishBulk();
		}
	}

	public void LoadProfile()
	{
		DictionaryValue data;
		// The lookup result isn't checked; the spell receives whatever data came back.
		KeyValueStorage.TryGetKeyValue(m_spellProfileKey, out data);

		m_spell.LoadProfile(data);
	}

}
