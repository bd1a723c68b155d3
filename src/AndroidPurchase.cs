/*
 * Wraps one Android billing purchase record that has already been parsed into a dictionary, and
 * keeps the raw JSON and signature next to the parsed fields. The constructor copies each known
 * key once, and read-only properties expose the results. IAPManager_AndroidNative builds
 * transactions from these values and passes Json and Signature to verification.
 */
using System.Collections.Generic;

// https://developer.android.com/google/play/billing/billing_reference.html#getPurchases

public class AndroidPurchase
{
    private string m_packageName;
    private string m_orderId;
    private string m_productId;
    private string m_developerPayload;
    private string m_type;
    private long m_purchaseTime;
    private AndroidPurchaseState m_purchaseState;
    private string m_purchaseToken;
    private string m_signature;
    private string m_json;

    public enum AndroidPurchaseState
    {
        Purchased,
        Canceled,
        Refunded
    }

    /// <summary>
    /// Keys absent from dict leave their field at the default, which is null or 0. A key that is
    /// present with a null value throws when ToString is called on it.
    /// </summary>
    public AndroidPurchase(Dictionary<string, object> dict, string json, string signature)
    {
        m_json = json;
        if (dict.ContainsKey("packageName"))
        {
            m_packageName = dict["packageName"].ToString();
        }
        if (dict.ContainsKey("orderId"))
        {
            m_orderId = dict["orderId"].ToString();
        }
        if (dict.ContainsKey("productId"))
        {
            m_productId = dict["productId"].ToString();
        }
        if (dict.ContainsKey("developerPayload"))
        {
            m_developerPayload = dict["developerPayload"].ToString();
        }
        if (dict.ContainsKey("type"))
        {
            // Unlike the other keys, this one uses as string, so a non-string value yields null
            // instead of its text.
            m_type = dict["type"] as string;
        }
        if (dict.ContainsKey("purchaseState"))
        {
            // The value is parsed through its text, so both 1 and "1" give Canceled. Non-numeric
            // text throws FormatException, and numbers outside 0 to 2 are cast as they are.
            m_purchaseState = (AndroidPurchaseState)int.Parse(dict["purchaseState"].ToString());
        }
        if (dict.ContainsKey("purchaseTime"))
        {
            m_purchaseTime = long.Parse(dict["purchaseTime"].ToString());
        }
        if (dict.ContainsKey("purchaseToken"))
        {
            m_purchaseToken = dict["purchaseToken"].ToString();
        }
        // A signature inside the dictionary takes precedence; the signature argument is used only
        // when that key is missing.
        if (dict.ContainsKey("signature"))
        {
            m_signature = dict["signature"].ToString();
        }
        else
        {
            m_signature = signature;
        }
    }

    public string PackageName { get { return m_packageName; } }
    public string OrderId { get { return m_orderId; } }
    public string ProductId { get { return m_productId; } }
    public string DeveloperPayload { get { return m_developerPayload; } }
    public string Type { get { return m_type; } }
    public long PurchaseTime { get { return m_purchaseTime; } }
    public AndroidPurchaseState PurchaseState { get { return m_purchaseState; } }
    public string PurchaseToken { get { return m_purchaseToken; } }
    public string Signature { get { return m_signature; } }
    public string Json { get { return m_json; } }
}
