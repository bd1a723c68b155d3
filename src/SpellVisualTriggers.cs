/// <summary>
/// The moment a spell visual template is spawned: when an effect begins, at its caster or at its
/// target.
/// </summary>
public enum SpellVisualTriggers
{
	Invalid,
	BeginEffect_Caster,
	BeginEffect_Target,
}
