// Stand-in for the Java store plugin com.melrilor.AndroidStore (Google Play billing), reached through
// AndroidJavaObject. It lists the products the game asks about with their prices as the Play Store would, and the
// device's account owns nothing and cannot pay: every purchase comes back cancelled, consuming finds
// nothing owned and no purchase verifies. Only a test may set AccountPays: then a listed product is
// bought, the purchase is signed here, verifies, and is owned until consumed. Replies go, as
// UnitySendMessage's do, on a later frame to the object named at Init.
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace com.melrilor
{
    public class AndroidStore
    {
        /// <summary>The prices and titles the Play Store gives some of the app's products: id, type, price in micros of USD, title.</summary>
        private static readonly (string id, string type, long micros, string title)[] s_listing =
        {
            ("gempack_1", "inapp", 990000, "Pile of Gems"),
            ("chestbundle_1", "inapp", 4990000, "Chest Bundle"),
            ("monthly_card", "inapp", 4990000, "Monthly Card"),
            ("investment_scheme", "subs", 9990000, "Investment Scheme"),
        };

        /// <summary>Set only by tests: the account pays for what it buys.</summary>
        public static bool AccountPays;

        private string m_messageObject;
        private MessageQueue m_messages;
        /// <summary>The products the game asked about, by id, with their type: the Play Store lists them.</summary>
        private readonly Dictionary<string, string> m_listed = new Dictionary<string, string>();
        private string[] m_iapDetails = new string[0];
        private string[] m_subsDetails = new string[0];
        private string m_purchaseFailedMessage;
        private string m_consumeFailedMessage;
        private PurchaseData m_purchase;
        private ConsumeData m_consumed;
        /// <summary>The purchases bought and not yet consumed, by purchase token.</summary>
        private readonly Dictionary<string, PurchaseData> m_owned = new Dictionary<string, PurchaseData>();

        /// <summary>Installs the plugin on the "device" when the SDK stand-ins load.</summary>
#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Register()
        {
            AndroidJavaObject.Register("com.melrilor.AndroidStore", args => new AndroidStore());
        }

        public void Init(bool autoFinalizePurchase, string messageObject)
        {
            m_messageObject = messageObject;
            var holder = new GameObject("AndroidStorePlugin");
            Object.DontDestroyOnLoad(holder);
            m_messages = holder.AddComponent<MessageQueue>();
            Send("RequestOnIAPSupported");
            Send("RequestOnSubsSupported");
        }

        public AndroidStore GetInterface()
        {
            return this;
        }

        /// <summary>Details of the asked products, which are listed from then on.</summary>
        public void RequestProductInfo(string[] inAppIds, string[] subscriptionIds)
        {
            m_iapDetails = Details(inAppIds, "inapp");
            m_subsDetails = Details(subscriptionIds, "subs");
            Send("RequestProductInfoReceived");
        }

        public void Purchase(string productId, bool subscription)
        {
            bool listed = m_listed.TryGetValue(productId, out string type) && type == (subscription ? "subs" : "inapp");
            if (listed && AccountPays)
            {
                string token = System.Guid.NewGuid().ToString("N");
                string data = MiniJSON.Json.Serialize(new Dictionary<string, object>
                {
                    { "orderId", "GPA." + token.Substring(0, 16) }, { "packageName", Application.identifier }, { "productId", productId },
                    { "purchaseTime", System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "purchaseState", 0 }, { "purchaseToken", token },
                });
                m_purchase = new PurchaseData { Data = data, Signature = System.Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(data))) };
                m_owned[token] = m_purchase;
                Send("RequestPurchaseSuccess");
                return;
            }
            m_purchaseFailedMessage = listed ? "Purchase cancelled: the account has no way to pay" : "Item unavailable: " + productId;
            Send("RequestPurchaseFailed");
        }

        /// <summary>The account's owned purchases: none.</summary>
        public void QueryPurchases()
        {
            Send("RequestPurchaseInfoReceived");
        }

        public void Consume(string purchaseToken, string productId, string transactionId)
        {
            if (purchaseToken != null && m_owned.Remove(purchaseToken))
            {
                m_consumed = new ConsumeData { Token = purchaseToken, ProductId = productId, TransactionId = transactionId };
                Send("RequestConsumeSuccess");
                return;
            }
            m_consumeFailedMessage = "Item not owned: " + productId;
            Send("RequestConsumeFailed");
        }

        /// <summary>Only a purchase signed here, and still owned, checks out.</summary>
        public bool Verify(string purchaseData, string signature, string storeKey)
        {
            foreach (var owned in m_owned.Values)
            {
                if (owned.Data == purchaseData && owned.Signature == signature) return true;
            }
            return false;
        }

        ProductInfo GetProductInfo() { return new ProductInfo { Iap = m_iapDetails, Subs = m_subsDetails }; }
        string GetPurchaseFailedMessage() { return m_purchaseFailedMessage; }
        PurchasesInfo GetPurchasesInfo() { return new PurchasesInfo(); }
        string GetConsumeFailedMessage() { return m_consumeFailedMessage; }
        PurchaseData GetSinglePurchaseData() { return m_purchase; }
        ConsumeData GetConsumeData() { return m_consumed; }

        /// <summary>An asked product the table does not price costs $1.99 under its own id.</summary>
        string[] Details(string[] ids, string type)
        {
            var details = new List<string>();
            foreach (var id in ids)
            {
                m_listed[id] = type;
                var product = System.Array.Find(s_listing, p => p.id == id);
                long micros = product.id != null ? product.micros : 1990000;
                details.Add(MiniJSON.Json.Serialize(new Dictionary<string, object>
                {
                    { "productId", id },
                    { "type", type },
                    { "price", "$" + (micros / 1000000m).ToString("0.00", CultureInfo.InvariantCulture) },
                    { "price_amount_micros", micros },
                    { "price_currency_code", "USD" },
                    { "title", product.title ?? id },
                }));
            }
            return details.ToArray();
        }

        void Send(string method)
        {
            m_messages.Queue(m_messageObject, method);
        }

        private class StringArray
        {
            private readonly string[] m_strings;
            public StringArray(string[] strings) { m_strings = strings; }
            public string[] GetStrings() { return m_strings; }
        }

        private class ProductInfo
        {
            public string[] Iap, Subs;
            public StringArray GetIap() { return new StringArray(Iap); }
            public StringArray GetSubs() { return new StringArray(Subs); }
        }

        private class PurchaseData
        {
            public string Data, Signature;
            public string GetPurchaseData() { return Data; }
            public string GetDataSignature() { return Signature; }
        }

        private class ConsumeData
        {
            public string Token, ProductId, TransactionId;
            public string GetPurchaseToken() { return Token; }
            public string GetProductId() { return ProductId; }
            public string GetTransactionId() { return TransactionId; }
        }

        private class PurchasesInfo
        {
            public StringArray GetPurchaseDataList() { return new StringArray(new string[0]); }
            public StringArray GetPurchaseSignatureList() { return new StringArray(new string[0]); }
        }

        /// <summary>Delivers the plugin's messages on the frame after they were sent.</summary>
        private class MessageQueue : MonoBehaviour
        {
            private readonly List<(string target, string method)> m_queued = new List<(string, string)>();

            public void Queue(string target, string method) { m_queued.Add((target, method)); }

            void Update()
            {
                var due = m_queued.ToArray();
                m_queued.Clear();
                foreach (var message in due)
                {
                    var target = GameObject.Find(message.target);
                    if (target != null) target.SendMessage(message.method, "");
                }
            }
        }
    }
}
