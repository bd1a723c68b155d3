using MelriLor.Assets.Scripts.Spells;

/// <summary>
/// Makes a caster's spell from a spell id in CharacterManager's spell tables. A null caster, an
/// empty id or an unknown id gives a spell that never casts, so owners can always hold one.
/// </summary>
public static class SpellFactory
{
	public static ISpell CreateFromDefinitionID(ISpellCaster caster, string id)
	{
		SpellDefinition definition = null;
		SpellEffectDefinition effect1 = null;
		SpellEffectDefinition effect2 = null;
		if (caster != null && !string.IsNullOrEmpty(id))
		{
			var characterManager = ManagerCollection.Get<CharacterManager>();
			definition = characterManager.SpellDatabase.GetDefinitionByStringId(id, true);
			if (definition != null)
			{
				effect1 = FindEffect(characterManager, definition.Effect1);
				effect2 = FindEffect(characterManager, definition.Effect2);
			}
		}
		return new Spell(caster, definition, effect1, effect2);
	}

	private static SpellEffectDefinition FindEffect(CharacterManager characterManager, string id)
	{
		return string.IsNullOrEmpty(id) ? null : characterManager.SpellEffectDatabase.GetDefinitionByStringId(id, true);
	}
}
