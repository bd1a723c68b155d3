/*
 * Instantiates the prefabs for one prestige type into the scene containers and sets the two scroll
 * sprites. It falls back to a random definition when no specific one is found. After the first
 * Load, later calls do nothing, so the chosen prestige stays fixed for this component.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrestigeSequenceLoader : MonoBehaviour
{
    [SerializeField] private Transform m_sequenceContainer = null;
    [SerializeField] private Transform m_bartContainer = null;

    [SerializeField] private Transform m_scrollTopContainer = null;
    [SerializeField] private Image m_scrollImage = null;
    [SerializeField] private Image m_scrollStampedImage = null;

    PrestigeVisualDatabase m_database = null;
    PrestigeVisualDefinition m_currentPrestige = null;

    bool m_loaded = false;

    public PrestigeVisualDefinition CurrentPrestige { get { return m_currentPrestige; } }

    public void UnLoad()
    {
    }

    /// <summary>
    /// Unknown is the default and skips the lookup, so a random prestige is used.
    /// </summary>
    public void Load(PrestigeType type = PrestigeType.Unknown)
    {
        if (m_loaded == true)
        {
            return;
        }

        m_currentPrestige = GetPrestige(type);

        InstantiateResourceObject(m_currentPrestige.SequenceResource, m_sequenceContainer);
        InstantiateResourceObject(m_currentPrestige.BarbResource, m_bartContainer);
        InstantiateResourceObject(m_currentPrestige.ScrollTopResource, m_scrollTopContainer);

        m_scrollImage.SetImage(m_currentPrestige.ScrollSprite);
        m_scrollStampedImage.SetImage(m_currentPrestige.ScrollStampedSprite);

        m_loaded = true;
    }

    private PrestigeVisualDefinition GetPrestige(PrestigeType type)
    {
        PrestigeVisualDefinition returnValue = null;

        // The database is taken from the manager on first use and then cached.
        if (m_database == null)
        {
            m_database = ManagerCollection.Get<PrestigeManager>().VisualDatabase;
        }

        if (type != PrestigeType.Unknown)
        {
            returnValue = m_database.GetDefinition(type);
        }

        // This also covers a specific type that has no definition in the database.
        if (returnValue == null)
        {
            returnValue = m_database.GetRandomDefinition();
        }

        return returnValue;
    }

    /// <summary>
    /// Returns null and adds nothing when the resource is invalid or does not load as a GameObject.
    /// Passing false keeps the prefab's local transform under the parent. Copying the name drops
    /// Unity's "(Clone)" suffix.
    /// </summary>
    private GameObject InstantiateResourceObject(ResourcesObject resource, Transform parent)
    {
        GameObject instantiated = null;

        if (resource.IsValid() == true)
        {
            GameObject obj = resource.LoadAs<GameObject>();

            if (obj != null)
            {
                instantiated = Instantiate<GameObject>(obj, parent, false);
                instantiated.name = obj.name;
            }
        }

        return instantiated;
    }

    /// <summary>
    /// This becomes true only at the end of Load, after every prefab and sprite has been applied.
    /// </summary>
    public bool IsLoaded()
    {
        return m_loaded;
    }
}
