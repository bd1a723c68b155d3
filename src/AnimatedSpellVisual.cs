/// <summary>
/// A spell visual that is all animation: its animator plays from the moment it is placed, and when
/// it is killed SpellVisual waits for the playing state to end before destroying it.
/// </summary>
public class AnimatedSpellVisual : SpellVisual
{
    protected override void StartEffect()
    {
    }

    protected override void StopEffect()
    {
    }
}
