using UnityEngine;

/// <summary>
/// The box a character or a view takes up in the world, centred on its transform plus an offset:
/// taps are checked against it, and a present is gone once its box no longer meets the view's.
/// </summary>
public class CharacterBounds : MonoBehaviour
{
    [SerializeField]
    private Vector3 m_center = Vector3.zero;
    [SerializeField]
    private Vector3 m_size = Vector3.one;

    /// <summary>The box in world space where the transform is now.</summary>
    public Bounds GetBounds()
    {
        return new Bounds(transform.position + m_center, m_size);
    }

    /// <summary>The box's width.</summary>
    public float GetWidth()
    {
        return m_size.x;
    }
}
