using System.Collections.Generic;

namespace MelriLor.Store
{
	/// <summary>
	/// One purchase as the store reports it: the catalogue product, the store's product id and
	/// purchasing (bundle) name, the store's transaction id and its receipt. Made with a Builder.
	/// </summary>
	public class Transaction
	{
		public Transaction(Builder builder)
		{
			Product = builder.Product;
			ProductIdentifier = builder.ProductIdentifier;
			BundleName = builder.BundleName;
			TransactionId = builder.TransactionId;
			Receipt = builder.Receipt;
		}

		public StoreProduct Product { get; private set; }
		public string ProductIdentifier { get; private set; }
		public string BundleName { get; private set; }
		public string TransactionId { get; private set; }
		public string Receipt { get; private set; }

		/// <summary>
		/// The transaction for analytics, by field name.
		/// </summary>
		public virtual Dictionary<string, object> ToDictionary()
		{
			var dict = new Dictionary<string, object>();
			dict.Add("ProductIdentifier", ProductIdentifier);
			dict.Add("BundleName", BundleName);
			dict.Add("TransactionId", TransactionId);
			dict.Add("Receipt", Receipt);
			return dict;
		}

		public class Builder
		{
			public StoreProduct Product;
			public string ProductIdentifier;
			public string BundleName;
			public string TransactionId;
			public string Receipt;

			public Builder SetProduct(StoreProduct product)
			{
				Product = product;
				return this;
			}

			public Builder SetProductIdentifier(string productIdentifier)
			{
				ProductIdentifier = productIdentifier;
				return this;
			}

			public Builder SetBundleName(string bundleName)
			{
				BundleName = bundleName;
				return this;
			}

			public Builder SetTransactionId(string transactionId)
			{
				TransactionId = transactionId;
				return this;
			}

			public Builder SetReceipt(string receipt)
			{
				Receipt = receipt;
				return this;
			}

			public virtual Transaction Build()
			{
				return new Transaction(this);
			}
		}
	}
}
