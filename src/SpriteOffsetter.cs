/*
 * Base for components that recompute a sort order when the world z of m_parentTransform changes or
 * when OrderOverride is set to a new value. Subclasses implement UpdateSortOrder and must assign
 * m_parentTransform before Update runs.
 */
using UnityEngine;

public abstract class SpriteOffsetter : MonoBehaviour
{
    protected const int OFFSET_MULTIPLIER = 10;
    protected Transform m_parentTransform;
    protected float m_previousZ;
    protected int m_orderOverride;

    public int OrderOverride
    {
        get { return m_orderOverride; }
        set
        {
            if (m_orderOverride != value)
            {
                m_orderOverride = value;
                UpdateSortOrder();
            }
        }
    }

    private void Update()
    {
        if (m_previousZ != m_parentTransform.position.z)
        {
            m_previousZ = m_parentTransform.position.z;
            UpdateSortOrder();
        }
    }

    protected abstract void UpdateSortOrder();
}
