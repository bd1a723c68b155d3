/*
 * Writes a cloud profile's play time, premium currency and soft currency into three texts, or --
 * in each when the profile is null. The identifier is read as a DKCCloudSaveIdentifier, and the
 * soft currency passes 2 to NumberFormatter.
 */
using MelriLor.CloudSave;
using UnityEngine;
using UnityEngine.UI;

public class CloudProfileUI : MonoBehaviour
{
    [SerializeField]
    Text m_timeText;

    [SerializeField]
    Text m_premiumCurrencyText;

    [SerializeField]
    Text m_cashText;

    public void SetProfile(CloudProfile profile)
    {
        if(profile == null)
        {
            m_timeText.text = "--";
            m_premiumCurrencyText.text = "--";
            m_cashText.text = "--";
            return;
        }

        var dkcIdentifier = (profile.CloudIdentifier as DKCCloudSaveIdentifier);

        m_timeText.text = TimeFormatterExtensions.TimeToString(dkcIdentifier.TotalSeconds);
        m_premiumCurrencyText.text = NumberFormatter.NumberToString(dkcIdentifier.CurrentPremiumCurrency);
        m_cashText.text = NumberFormatter.NumberToString(dkcIdentifier.CurrentSoftCurrency,2);
    }
}
