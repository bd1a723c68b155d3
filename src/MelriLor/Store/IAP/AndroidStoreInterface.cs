/*
 * Receives results from a Java-side store object and raises them as C# values on static events.
 * SetStoreObject must run first, because every Request handler takes no arguments and reads its
 * payload from the interface object fetched there. Success handlers pull strings or string arrays
 * across JNI, parse them as JSON and wrap them in AndroidSkuInfo, AndroidPurchase or Transaction
 * values. Failure handlers fetch a message string and pass it on unchanged.
 */
using MelriLor.Core;
using MelriLor.Store;
using MelriLor.Store.IAP;
using UnityEngine;
using System.Collections.Generic;

namespace MelriLor.Store.IAP
{
	public class AndroidStoreInterface : MonoBehaviour
	{
		public static event System.Action iapSupportedEvent;
		public static event System.Action subsSupportedEvent;

		public static event System.Action iapNotSupportedEvent;
		public static event System.Action subsNotSupportedEvent;

		public static event System.Action<IList<AndroidSkuInfo>> queryIapSuccess;
		public static event System.Action<string> queryIapFail;

		public static event System.Action<AndroidPurchase> purchaseIapSuccess;
		public static event System.Action<string> purchaseIapFailed;

		public static event System.Action<List<AndroidPurchase>> queryPurchaseSuccess;
		public static event System.Action<string> queryPurchaseFailed;

		public static event System.Action<string> consumeFailed;
		public static event System.Action<Transaction> consumeSuccess;

		private AndroidJavaObject m_storeObject;
		/// <summary>
		/// Obtained from the store object's GetInterface; it stays null until SetStoreObject runs,
		/// and every result-reading handler depends on it.
		/// </summary>
		private AndroidJavaObject m_storeInterfaceObject;

		public void SetStoreObject(AndroidJavaObject storeObject)
		{
			m_storeObject = storeObject;
			m_storeInterfaceObject = m_storeObject.Call<AndroidJavaObject>("GetInterface");
		}

		/// <summary>
		/// Each entry of the Java string array is one JSON object describing a product; it is
		/// parsed and appended, so repeated calls on the same list concatenate.
		/// </summary>
		void AddToList(List<AndroidSkuInfo> list, AndroidJavaObject arrayHolder)
		{
			AndroidJavaObject arr = arrayHolder.Call<AndroidJavaObject>("GetStrings");
			foreach(string skuInfoString in AndroidJNIHelper.ConvertFromJNIArray<string[]>(arr.GetRawObject()))
			{
				// If the parse result isn't a string-keyed dictionary, the as cast hands null to
				// AndroidSkuInfo.
				var skuInfoDictionary = JSON.Deserialise(skuInfoString) as Dictionary<string, object>;
				list.Add(new AndroidSkuInfo(skuInfoDictionary));
			}
		}

		public void RequestProductInfoReceived()
		{
			var skuInfo = m_storeInterfaceObject.Call<AndroidJavaObject>("GetProductInfo");
			var iapArr = skuInfo.Call<AndroidJavaObject>("GetIap");
			var subsArr = skuInfo.Call<AndroidJavaObject>("GetSubs");
			List<AndroidSkuInfo> skuList = new List<AndroidSkuInfo>();
			// In-app products come first and subscriptions after them in one list; for example, 3
			// iap entries and 2 subs give 5 items with the subs at indexes 3 and 4.
			AddToList(skuList, iapArr);
			AddToList(skuList, subsArr);
			
			queryIapSuccess(skuList);
		}

		public void RequestProductInfoFailed()
		{
			string message = m_storeInterfaceObject.Call<string>("GetProductInfoFailedMessage");
			
			queryIapFail(message);
		}

		public void RequestPurchaseFailed()
		{
			string message = m_storeInterfaceObject.Call<string>("GetPurchaseFailedMessage");
			
			purchaseIapFailed(message);
		}

		public void RequestPurchaseSuccess()
		{
			var singlePurchaseData = m_storeInterfaceObject.Call<AndroidJavaObject>("GetSinglePurchaseData");
			var purchaseDataString = singlePurchaseData.Call<string>("GetPurchaseData");
			var dataSignature = singlePurchaseData.Call<string>("GetDataSignature");

			// The unparsed string is passed along with the dictionary, so the exact text that the
			// signature accompanies is kept as received.
			var purchaseDataDictionary = JSON.Deserialise(purchaseDataString) as Dictionary<string, object>;
			var purchaseData = new AndroidPurchase(purchaseDataDictionary, purchaseDataString, dataSignature);
			
			purchaseIapSuccess(purchaseData);
		}

		/// <summary>
		/// The support and no-support callbacks carry no payload and just forward to the matching
		/// event.
		/// </summary>
		public void RequestOnIAPSupported()
		{
			iapSupportedEvent();
		}

		public void RequestOnSubsSupported()
		{
			subsSupportedEvent();
		}

		public void RequestOnIAPNotSupported()
		{
			iapNotSupportedEvent();
		}

		public void RequestOnSubsNotSupported()
		{
			subsNotSupportedEvent();
		}

		public void RequestPurchaseInfoReceived()
		{
			var purchaseInfo = m_storeInterfaceObject.Call<AndroidJavaObject>("GetPurchasesInfo");
			var purchaseDataList = purchaseInfo.Call<AndroidJavaObject>("GetPurchaseDataList");
			var purchaseSignatureList = purchaseInfo.Call<AndroidJavaObject>("GetPurchaseSignatureList");

			var purchaseDataArr = purchaseDataList.Call<AndroidJavaObject>("GetStrings");
			var purchaseDataStrArr = AndroidJNIHelper.ConvertFromJNIArray<string[]>(purchaseDataArr.GetRawObject());

			var purchaseSignatureArr = purchaseSignatureList.Call<AndroidJavaObject>("GetStrings");
			var purchaseSignatureStrArr = AndroidJNIHelper.ConvertFromJNIArray<string[]>(purchaseSignatureArr.GetRawObject());

			List<AndroidPurchase> purchaseHistory = new List<AndroidPurchase>();
			// Data and signatures are paired by index, so the signature for purchase i must sit at
			// index i; the loop length follows the data array alone.
			for(int i = 0 ; i < purchaseDataStrArr.Length ; ++i)
			{
				var purchaseData = JSON.Deserialise(purchaseDataStrArr[i]) as Dictionary<string, object>;
				var data = new AndroidPurchase(purchaseData, purchaseDataStrArr[i], purchaseSignatureStrArr[i]);
				purchaseHistory.Add(data);
			}
			
			queryPurchaseSuccess(purchaseHistory);
		}

		public void RequestPurchaseInfoFailed()
		{
			string message = m_storeInterfaceObject.Call<string>("GetPurchaseInfoFailedMessage");
			
			queryPurchaseFailed(message);
		}

		public void RequestConsumeFailed()
		{
			string message = m_storeInterfaceObject.Call<string>("GetConsumeFailedMessage");
			
			consumeFailed(message);
		}

		public void RequestConsumeSuccess()
		{
			var consumeData = m_storeInterfaceObject.Call<AndroidJavaObject>("GetConsumeData");
			// The purchase token is stored as the transaction's receipt.
			string receipt = consumeData.Call<string>("GetPurchaseToken");
			string purchaseIdentifier = consumeData.Call<string>("GetProductId");
			string transactionId = consumeData.Call<string>("GetTransactionId");

			// The catalogue lookup turns the product identifier into a product, and the
			// transaction records both that product and the identifier itself.
			var product = Singleton<StoreManager>.Instance.Catalogue.GetProductFromPurchaseProductIdentifier(purchaseIdentifier);
			var transaction = new Transaction.Builder()
											.SetProduct(product)
											.SetProductIdentifier(purchaseIdentifier)
											.SetReceipt(receipt)
											.SetTransactionId(transactionId)
											.Build();
			consumeSuccess(transaction);
		}
	}
}
