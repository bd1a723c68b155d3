/*
 * Abstract Unity component that holds a shareable item's title, message and rarity, plus a
 * screenshot copied from a render texture. Subclasses fill the protected title, message and rarity
 * fields, build the visual and handle clicks, while readers see only the read-only properties.
 */
using System;
using UnityEngine;

public abstract class ShareObject : MonoBehaviour
{
    [SerializeField]
    protected string m_titleKey;

    [SerializeField]
    protected string[] m_messageKeys;

    protected string m_title;
    protected string m_message;
    protected Rarity m_objectRarity;

    private Texture2D m_screenshot;

    public string Title
    {
        get
        {
            return m_title;
        }
    }

    public string Message
    {
        get
        {
            return m_message;
        }
    }

    public Texture2D Screenshot
    {
        get
        {
            return m_screenshot;
        }
    }

    public Rarity Rarity
    {
        get
        {
            return m_objectRarity;
        }
    }

    protected string TitleKey
    {
        get
        {
            return m_titleKey;
        }
    }

    protected string[] MessageKeys
    {
        get
        {
            return m_messageKeys;
        }
    }

    protected string RandomMessageKey
    {
        get
        {
            // The int overload of Random.Range excludes its upper bound, so three keys give an
            // index of 0, 1 or 2. It needs at least one key, because an empty array gives Range(0,
            // 0), which returns 0, and that index is out of range.
            return m_messageKeys[UnityEngine.Random.Range(0, m_messageKeys.Length)];
        }
    }

    public void CaptureScreen(RenderTexture renderTexture)
    {
        // Each call replaces the stored screenshot with a newly created texture.
        m_screenshot = RenderTextureToTexture2D(renderTexture);
    }

    private Texture2D RenderTextureToTexture2D(RenderTexture renderTexture)
    {
        // The copy matches the source size in RGB24 without mipmaps, so any alpha in the render
        // texture is not kept.
        Texture2D texture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);
        //backup the current RenderTexture
        RenderTexture previous = RenderTexture.active;
        //set the current RenderTexture to the one we read from
        RenderTexture.active = renderTexture;
        //copy the pixels from the RenderTexture to the new Texture
        texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        //reset the active RenderTexture
        RenderTexture.active = previous;

        return texture;
    }

    /// <summary>
    /// Subclasses build the visual from an animation state hash and a normalised time.
    /// </summary>
    protected abstract void CreateVisual(int animNameHash, float animNormalisedTime);

    public abstract void OnClicked();
}
