using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The art of each chest type: the closed chest and the small icon for compact rows.
/// </summary>
[Serializable]
public class ChestVisuals
{
    [Serializable]
    public class ChestVisual
    {
        public ChestType Type;
        public Sprite ClosedSprite;
        public Sprite SmallSprite;
    }

    [SerializeField]
    private List<ChestVisual> m_visuals = new List<ChestVisual>();

    /// <summary>
    /// Null when the type has no art.
    /// </summary>
    public Sprite GetClosedSpriteForChestType(ChestType type)
    {
        ChestVisual visual = m_visuals.Find(v => v.Type == type);
        return visual != null ? visual.ClosedSprite : null;
    }

    public Sprite GetSmallSpriteForChestType(ChestType type)
    {
        ChestVisual visual = m_visuals.Find(v => v.Type == type);
        return visual != null ? visual.SmallSprite : null;
    }
}
