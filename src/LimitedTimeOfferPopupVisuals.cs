/*
 * Exposes a serialized chest store item populator and relays purchase and close actions to a
 * LimitedTimeOfferPopup. Popup must be assigned before _Purchase or _Close is called, because both
 * forward to it without a check.
 */
using UnityEngine;

/*
    LimitedTimeOfferPopupVisuals
    Manages the chest visuals on the LTO popup.
*/

public class LimitedTimeOfferPopupVisuals : MonoBehaviour
{
    [SerializeField]
    private IAPChestStoreItemPopulator m_chestStoreItem;

    LimitedTimeOfferPopup m_popup;
    public IAPChestStoreItemPopulator ChestStoreItemPopulator
    {
        get
        {
            return m_chestStoreItem;
        }
    }

    public LimitedTimeOfferPopup Popup
    {
        get
        {
            return m_popup;
        }
        set
        {
            m_popup = value;
        }
    }

    public void _Purchase()
    {
        m_popup._Purchase();
    }

    public void _Close()
    {
        m_popup._Close();
    }
}
