using UnityEngine;

/// <summary>
/// Fakes rim lighting on a sprite with a second renderer drawn over it. When localisation swaps
/// the sprite's material, the rim renderer takes the same material so its rim map matches.
/// </summary>
public class FakeRimSprite : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer m_rimRenderer;

    /// <summary>
    /// A null material, where the language has none, leaves the rim as it was.
    /// </summary>
    public void UpdateSpriteRimMapAfterLocalisation(Material material)
    {
        if (material != null && m_rimRenderer != null)
        {
            m_rimRenderer.material = material;
        }
    }
}
