/*
 * Holds one database entry's visual assets: a prefab resource, three sprites and two sprite key
 * strings, all set through Unity serialization. Each getter logs a warning with the definition ID
 * when its asset is missing, then returns the value anyway. Callers still receive null, or
 * whatever the load yields, and must handle that themselves.
 */
using UnityEngine;
using UnityEngine.Serialization;

public abstract class ACollectableVisualDefinition : DatabaseDefinition
{
    /// <summary>
    /// FormerlySerializedAs makes Unity also read data stored under the other listed name into this
    /// field, so assets serialized with either name keep their ID.
    /// </summary>
    [SerializeField][FormerlySerializedAs("m_monsterId")] private string m_definitionId;

    [SerializeField] private ResourcesObject m_prefabResource;
    [SerializeField] private Sprite m_roundPortraitSprite;
    [SerializeField] private Sprite m_portraitSprite;
    [SerializeField] private Sprite m_fullSizeSprite;

    [SerializeField] private string m_roundPortraitSpriteKey;
    [SerializeField] private string m_portraitSpriteKey;

    public override string ID
    {
        get { return m_definitionId; }
    }
    public GameObject Template
    {
        get
        {
            // The warning does not stop the load; LoadAs is still called on an invalid resource.
            if (!m_prefabResource.IsValid())
            {
                DKCLog.Warning("Missing visual prefab for visual definition {0}", m_definitionId);
            }

            return m_prefabResource.LoadAs<GameObject>();
        }
    }

    public Sprite RoundPortraitSprite
    {
        get
        {
            if (m_roundPortraitSprite == null)
            {
                DKCLog.Warning("Missing portrait sprite for visual definition {0}", m_definitionId);
            }

            return m_roundPortraitSprite;
        }
    }
    public Sprite PortraitSprite
    {
        get
        {
            if (m_portraitSprite == null)
            {
                DKCLog.Warning("Missing portrait sprite for visual definition {0}", m_definitionId);
            }

            return m_portraitSprite;
        }
    }
    public Sprite FullSizeSprite
    {
        get
        {
            if (m_fullSizeSprite == null)
            {
                DKCLog.Warning("Missing full size sprite for visual definition {0}", m_definitionId);
            }

            return m_fullSizeSprite;
        }
    }
    
    public string RoundPortraitSpriteKey
    {
        get
        {
            // Only null triggers the warning for the key strings, while the sprite getters compare
            // the Unity object against null.
            if (m_roundPortraitSpriteKey == null)
            {
                DKCLog.Warning("Missing portrait sprite for visual definition {0}", m_definitionId);
            }
    
            return m_roundPortraitSpriteKey;
        }
    }
    public string PortraitSpriteKey
    {
        get
        {
            if (m_portraitSpriteKey == null)
            {
                DKCLog.Warning("Missing portrait sprite for visual definition {0}", m_definitionId);
            }
    
            return m_portraitSpriteKey;
        }
    }
}
