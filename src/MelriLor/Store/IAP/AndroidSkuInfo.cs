using System.Collections.Generic;

namespace MelriLor.Store.IAP
{
	/// <summary>
	/// A product's details from Google Play (its SkuDetails JSON): the id, the price in micros of
	/// its currency and the price as shown to the player.
	/// </summary>
	public class AndroidSkuInfo : IPurchaseInformation
	{
		private string m_productId;
		private long m_priceAmountMicros;
		private string m_currencyCode;
		private string m_price;

		public AndroidSkuInfo(Dictionary<string, object> dict)
		{
			object value;
			if (dict.TryGetValue("productId", out value))
			{
				m_productId = value.ToString();
			}
			if (dict.TryGetValue("price_amount_micros", out value))
			{
				m_priceAmountMicros = long.Parse(value.ToString());
			}
			if (dict.TryGetValue("price_currency_code", out value))
			{
				m_currencyCode = value.ToString();
			}
			if (dict.TryGetValue("price", out value))
			{
				m_price = value.ToString();
			}
		}

		public string ProductId { get { return m_productId; } }

		public decimal GetPrice()
		{
			return m_priceAmountMicros / 1000000m;
		}

		public string GetCurrencyCode()
		{
			return m_currencyCode;
		}

		public string GetLocalisedPrice()
		{
			return m_price;
		}
	}
}
