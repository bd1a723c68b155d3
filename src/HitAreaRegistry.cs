using System.Collections.Generic;

/// <summary>
/// Holds the hit areas that override all others, as a tutorial step limits touches to its target.
/// </summary>
public class HitAreaRegistry : SingletonInstance<HitAreaRegistry>
{
    private readonly List<HitArea> m_overrides = new List<HitArea>();

    public void RegisterOverrideHitArea(HitArea hitArea)
    {
        if (!m_overrides.Contains(hitArea))
        {
            m_overrides.Add(hitArea);
        }
    }

    public void ClearOverrides()
    {
        m_overrides.Clear();
    }
}
