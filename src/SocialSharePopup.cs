/*
 * Popup that builds the share screen. It shows the share camera's render target and creates a
 * button for each GetSocial provider that is allowed (listed in m_safeShares, or all when the
 * EnableAllSocialNetworks restriction is set) and has icon details. Button clicks go to
 * ShareToPlatform and then to the share manager with the share stored at Awake. Initialize tints
 * the mask by the share's rarity, and Close ends the manager's current share.
 */
using System.Collections.Generic;
using GetSocialSdk.Core;
using MelriLor;
using MelriLor.Core.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SocialSharePopup : Popup
{
    [SerializeField]
    private RawImage m_rawImage;

    [SerializeField]
    private RectTransform m_buttonParent = null;

    [SerializeField]
    private Image m_platformMask;

    [SerializeField]
    private SocialIconDictionary m_iconCollection = new SocialIconDictionary();

    [SerializeField]
    private List<string> m_safeShares = new List<string>();

    [SerializeField]
    private GameObject m_buttonPrefab;

    private ShareObject m_shareObject;
    private DKCShareManager m_shareManager;

    protected override void Awake()
    {
        base.Awake();
        m_shareManager = ManagerCollection.Get<DKCShareManager>();
        // The share is captured once here: ShareToPlatform uses this stored copy, while
        // _OnShareImageClicked reads CurrentShare again.
        m_shareObject = m_shareManager.CurrentShare;

        // The raw image displays whatever the share camera renders into its target texture.
        m_rawImage.texture = m_shareManager.Camera.targetTexture;

        string[] supportedProviders = GetSocial.Instance.GetSupportedInviteProviders();

        // Stays false when no RestrictionsManager is found, so only the safe list applies.
        bool enableAllSocialNetworks = false;
        RestrictionsManager restrictionsManager = ManagerCollection.Get<RestrictionsManager>();

        if (restrictionsManager != null)
        {
            enableAllSocialNetworks = restrictionsManager.Restrictions.EnableAllSocialNetworks;
        }

        DKCLog.Log("Providers for GetSocial: " + supportedProviders.Length + " (" + string.Join(", ", supportedProviders) + ")");

        for (int i = 0; i < supportedProviders.Length; i++)
        {
            string supportedProvider = supportedProviders[i];

            // For example, a provider "email" that is absent from m_safeShares while the flag is
            // false gets no button.
            if (enableAllSocialNetworks == false && !m_safeShares.Contains(supportedProvider))
            {
                DKCLog.Log("Provider excluded: " + supportedProvider);
                continue;
            }
            else
            {
                DKCLog.Log("Provider included: " + supportedProvider);
            }

            SocialProviderDetails details;
            // An allowed provider with no entry in m_iconCollection gets no button, only a
            // warning.
            if (m_iconCollection.TryGetValue(supportedProvider, out details))
            {
                GameObject newButton = Instantiate(m_buttonPrefab);
                newButton.transform.SetParent(m_buttonParent);

                SocialShareButton buttonBehaviour = newButton.GetComponent<SocialShareButton>();

                // ShareToPlatform becomes the callback, so a click passes this provider name as
                // the platform.
                buttonBehaviour.Initialise(supportedProvider, details, ShareToPlatform);
            }
            else
            {
                DKCLog.Warning("No icon provded for sharing provider: " + supportedProvider);
            }
        }

        // Sent once per popup Awake, marking that the share screen was opened.
        Tracking.Instance.SendButtonActionEvent(FunnelData.FunnelType.Social, Tracking.Button.AccessedScreenWithButton);
    }

    public void Initialize(ShareObject share)
    {
        // If no rarity definition is found, an error is logged and the mask colour is left
        // unchanged.
        RarityVisualDefinition rarity = ManagerCollection.Get<CollectableVisualsManager>().GetRarityByRarity(share.Rarity);

        if (rarity != null)
        {
            m_platformMask.SetColor(rarity.InfoPopupBackPanelColor);
        }
        else
        {
            DKCLog.Error("Can not find Rarity for " + share.Rarity);
        }
    }

    public void ShareToPlatform(string platform)
    {
        m_shareManager.ShareToPlatform(m_shareObject, platform);
        Tracking.Instance.SendButtonActionEvent(FunnelData.FunnelType.Social, Tracking.Button.PressesButton);
    }

    public override void Close()
    {
        // The base popup closes before the manager ends the share.
        base.Close();
        m_shareManager.EndShare();
    }

    public void _OnShareImageClicked(Vector3 screenPosition)
    {
        ManagerCollection.Get<DKCShareManager>().CurrentShare.OnClicked();
    }

    [System.Serializable]
    public class SocialProviderDetails
    {
        /// <summary>
        /// SocialShareButton picks the label from LocalisationKey first, then UnlocalizedName, then
        /// the upper-cased provider key.
        /// </summary>
        public string UnlocalizedName;
        public string LocalisationKey;
        public Sprite Sprite;
    }

    [System.Serializable]
    public class SocialIconDictionary : SerializableDictionary<string, SocialProviderDetails>
    {
    }
}
