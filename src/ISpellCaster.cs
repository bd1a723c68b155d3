/// <summary>
/// Whatever casts a spell: its level scales the spell's effects, its health and damage feed the
/// heal and nuke values, and it hears of each cast and each applied effect.
/// </summary>
public interface ISpellCaster : ISpellLocation
{
	int Level { get; }
	int MaxHealth { get; }

	int DetermineMinDamage();
	bool IsAllowedToCastSpells();
	bool IsAlive();
	void OnSpellCast(ISpell spell);
	void OnSpellEffectApplied(OngoingEffect effect, ISpellTarget target);
}
