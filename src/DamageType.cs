/// <summary>
/// What dealt (or healed) an amount; damage numbers pick their look from it.
/// </summary>
public enum DamageType
{
	None,
	Tap,
	TapBuffed,
	Raider,
	Defender,
	Heal,
	Spell,
	Curse,
}
