/*
 * Serialized database entries that map an ID to a spell icon and a list of visual templates.
 * SpellVisualCollection is the database that the visuals manager searches by string ID. Each
 * template gives the SpellVisual prefab to spawn, whether it goes in the room UI container, what
 * it targets, which trigger spawns it, limits on duplicates, whether it can be mirrored, and its
 * cast and hit sounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpellVisualsData : DatabaseDefinition
{
    public override string ID
    {
        get
        {
            return m_id;
        }
    }

    public Sprite SpellIcon
    {
        get
        {
            // A warning is logged on every read while the icon is unassigned. Null is still
            // returned to the caller.
            if(m_spellIcon == null)
            {
                DKCLog.Warning("Missing sprite for spell {0}", m_id);
            }

            return m_spellIcon;
        }
    }

    public List<SpellVisualTemplateData> Templates
    {
        get
        {
            return m_templates;
        }
    }

    [SerializeField]
    private Sprite m_spellIcon;
    [SerializeField]
    private string m_id = string.Empty;
    [SerializeField]
    private List<SpellVisualTemplateData> m_templates = new List<SpellVisualTemplateData>();
}

[Serializable]
public class SpellVisualCollection : Database<SpellVisualsData>
{
}

[Serializable]
public class SpellVisualTemplateData
{
    public SpellVisual Template
    {
        get
        {
            return m_template;
        }
    }

    public bool UI
    {
        get
        {
            return m_ui;
        }
    }

    public SpellVisualTargets Target
    {
        get
        {
            return m_target;
        }
    }

    public SpellVisualTriggers Trigger
    {
        get
        {
            return m_trigger;
        }
    }

    public bool AllowMultiplePerCaster
    {
        get
        {
            return m_allowMultiplePerCaster;
        }
    }

    public bool AllowMultiplePerTarget
    {
        get
        {
            return m_allowMultiplePerTarget;
        }
    }

    public bool CanBeFlipped
    {
        get
        {
            return m_canBeFlipped;
        }
    }

    public SFXAudioKey SpellCastSound
    {
        get
        {
            return m_castSound;
        }
    }
    
    public SFXAudioKey HitSound
    {
        get
        {
            return m_hitSound;
        }
    }

    [SerializeField]
    private SpellVisual m_template;
    [SerializeField]
    private bool m_ui = false;
    /// <summary>
    /// When true, the spawned instance is mirrored on x (x scale of -1) if the caster is a Raider.
    /// </summary>
    [SerializeField]
    private bool m_canBeFlipped = false;
    [SerializeField]
    private SFXAudioKey m_castSound;
    [SerializeField]
    private SFXAudioKey m_hitSound;
    /// <summary>
    /// By default the visual spawns on the target passed to SpawnSpellVisuals.
    /// </summary>
    [SerializeField]
    private SpellVisualTargets m_target = SpellVisualTargets.Targets;
    /// <summary>
    /// A template spawns only when SpawnSpellVisuals is called with the same trigger value as this
    /// field.
    /// </summary>
    [SerializeField]
    private SpellVisualTriggers m_trigger = SpellVisualTriggers.Invalid;
    /// <summary>
    /// When false, the template is skipped if any live instance of the same prefab is already
    /// tracked for the effect or caster.
    /// </summary>
    [SerializeField]
    private bool m_allowMultiplePerCaster = true;
    /// <summary>
    /// When false, a spawn is skipped only for a location that already has a live instance of the
    /// same prefab. Other locations still get one.
    /// </summary>
    [SerializeField]
    private bool m_allowMultiplePerTarget = true;
}
