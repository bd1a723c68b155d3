/*
 * One provider button that shows that provider's icon and label and, when clicked, passes the
 * provider name to the callback given at setup.
 */
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

public class SocialShareButton : MonoBehaviour
{
    [SerializeField]
    private Image m_iconImage = null;

    [SerializeField]
    private Text[] m_providerLabels = null;

    private string m_providerName;
    private System.Action<string> m_callback;

    /// <summary>
    /// Must run before OnClick, since OnClick invokes m_callback directly.
    /// </summary>
    public void Initialise(string providerName, SocialSharePopup.SocialProviderDetails providerDetails, System.Action<string> callback)
    {
        m_iconImage.sprite = providerDetails.Sprite;
        m_callback = callback;
        m_providerName = providerName;

        string label;

        // The label is chosen in order: a translated localisation key, then the unlocalised name,
        // then the provider name in upper case, so "facebook" with neither field set shows
        // "FACEBOOK".
        if (!string.IsNullOrEmpty(providerDetails.LocalisationKey))
        {
            label = Localisation.Instance.Translate(providerDetails.LocalisationKey);
        }
        else if(!string.IsNullOrEmpty(providerDetails.UnlocalizedName))
        {
            label = providerDetails.UnlocalizedName;
        }
        else
        {
            label = providerName.ToUpper();
        }

        // Every label gets the same text.
        for (int i = 0; i < m_providerLabels.Length; i++)
        {
            m_providerLabels[i].text = label;
        }
    }

    public void OnClick()
    {
        m_callback(m_providerName);
    }
}
