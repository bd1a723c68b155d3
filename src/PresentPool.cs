using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Keeps presents that have left for the next spawn of the same template: a spawn takes one of
/// them, or makes a new copy of the template when there is none.
/// </summary>
[Serializable]
public class PresentPool
{
    private readonly Dictionary<BasePresent, List<BasePresent>> m_pooled = new Dictionary<BasePresent, List<BasePresent>>();
    private readonly Dictionary<BasePresent, BasePresent> m_templates = new Dictionary<BasePresent, BasePresent>();

    /// <summary>A present of template under parent, active or not as asked.</summary>
    public BasePresent Spawn(BasePresent template, Transform parent, bool startActive)
    {
        List<BasePresent> pooled;
        BasePresent present;
        if (m_pooled.TryGetValue(template, out pooled) && pooled.Count > 0)
        {
            present = pooled[pooled.Count - 1];
            pooled.RemoveAt(pooled.Count - 1);
            present.transform.SetParent(parent, false);
        }
        else
        {
            present = Object.Instantiate(template, parent);
            m_templates[present] = template;
        }
        present.gameObject.SetActive(startActive);
        return present;
    }

    /// <summary>Puts the present away until its template is spawned again.</summary>
    public void Despawn(BasePresent present)
    {
        present.gameObject.SetActive(false);
        var template = m_templates[present];
        List<BasePresent> pooled;
        if (!m_pooled.TryGetValue(template, out pooled))
        {
            pooled = new List<BasePresent>();
            m_pooled[template] = pooled;
        }
        pooled.Add(present);
    }
}
