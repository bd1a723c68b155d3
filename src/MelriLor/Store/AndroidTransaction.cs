/*
 * Extends the base transaction with an Android purchase's signature, raw purchase data and
 * purchase token. These are filled through a fluent builder whose setters each return the builder
 * for chaining. Build then produces an AndroidTransaction that copies the three fields across.
 */
using System.Collections.Generic;
using MelriLor.Store.IAP;

namespace MelriLor.Store
{
	public class AndroidTransaction : Transaction
	{
		public AndroidTransaction(AndroidBuilder builder) :
			base(builder)
		{
			Signature = builder.Signature;
			PurchaseData = builder.PurchaseData;
			PurchaseToken = builder.PurchaseToken;
		}

		public string Signature { get; private set; }
		public string PurchaseData { get; private set; }
		public string PurchaseToken { get; private set; }

		public class AndroidBuilder : Builder
		{
			public string Signature;
			public string PurchaseData;
			public string PurchaseToken;

			public AndroidBuilder SetSignature(string signature)
			{
				this.Signature = signature;
				return this;
			}

			public AndroidBuilder SetPurchaseData(string purchaseData)
			{
				this.PurchaseData = purchaseData;
				return this;
			}

			public AndroidBuilder SetPurchaseToken(string purchaseToken)
			{
				this.PurchaseToken = purchaseToken;
				return this;
			}

			public override Transaction Build()
			{
				return new AndroidTransaction(this);
			}
		}

		/// <summary>
		/// Appends the three Android fields after the base entries; Dictionary.Add throws if the
		/// base dictionary already holds any of these keys.
		/// </summary>
		public override Dictionary<string, object> ToDictionary()
		{
			var dict = base.ToDictionary();
			dict.Add("Signature", Signature);
			dict.Add("PurchaseData", PurchaseData);
			dict.Add("PurchaseToken", PurchaseToken);
			return dict;
		}
	}
}
