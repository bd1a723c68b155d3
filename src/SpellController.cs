using System.Collections.Generic;

/// <summary>
/// The spells the couriers have started and that still run; the top bar shows the courier effect
/// while any does.
/// </summary>
public class SpellController
{
    private readonly List<OngoingEffect> m_activeSpells = new List<OngoingEffect>();

    public List<OngoingEffect> ActiveSpells { get { return m_activeSpells; } }
}
