using UnityEngine;

/// <summary>
/// Holds the build's Restrictions, read from its settings.
/// </summary>
public class RestrictionsManager : MonoBehaviour
{
    [SerializeField]
    private Restrictions m_restrictions = new Restrictions();

    public Restrictions Restrictions
    {
        get { return m_restrictions; }
    }
}
