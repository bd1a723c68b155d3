using System.Collections;
using System.Collections.Generic;
using MelriLor.Core.Storage;
using UnityEngine;

namespace MelriLor.Store
{
	/// <summary>
	/// One product of the catalogue, made from its definition: an identifier, a category, whether it
	/// is consumable or a subscription, free-form properties (chest_id, reward_id, sub_id, ...) and
	/// its purchasings, each naming the product in every store. A loaded definition is kept in the
	/// profile under "st:p:" and its identifier, listed in "st:pl", for the next start.
	/// </summary>
	public class StoreProduct : ScriptableObject
	{
		public const string IdentifierKey = "identifier";
		private const string ProductKeyPrefix = "st:p:";
		private const string ProductListKey = "st:pl";
		private const string PurchaseCountKeyPrefix = "st:pc:";

		public string Identifier;
		public string Category;
		public bool Consumable;
		public bool Subscription;
		public bool Enabled;
		public Dictionary<string, string> Properties = new Dictionary<string, string>();
		public List<Purchasing> ProductPurchasing = new List<Purchasing>();

		/// <summary>
		/// How often the store has reported this product bought, counted over every start.
		/// </summary>
		public int PurchaseCount { get; private set; }

		/// <summary>
		/// The product's own purchasing: the first one listed.
		/// </summary>
		public Purchasing PurchaseInformation
		{
			get { return ProductPurchasing.Count > 0 ? ProductPurchasing[0] : null; }
		}

		/// <summary>
		/// The purchasing named "default", else the product's own.
		/// </summary>
		public Purchasing DefaultPurchaseInformation
		{
			get { return GetPurchasingByName("default") ?? PurchaseInformation; }
		}

		/// <summary>
		/// Names the product and takes its definition from the profile when one was kept there.
		/// </summary>
		public void Construct(string identifier)
		{
			Identifier = identifier;
			name = identifier;
			DictionaryValue cached;
			if (KeyValueStorage.TryGetKeyValue(ProductKeyPrefix + identifier, out cached))
			{
				Apply((Dictionary<string, object>)FromValue(cached));
			}
		}

		public void Initialise()
		{
			PurchaseCount = KeyValueStorage.GetValue(PurchaseCountKeyPrefix + Identifier, 0);
		}

		/// <summary>
		/// Takes the definition and keeps it in the profile; false when it has no purchasing list.
		/// </summary>
		public bool Load(IDictionary<string, object> definition)
		{
			if (!Apply(definition))
			{
				return false;
			}
			var saved = (DictionaryValue)ToValue(Save());
			KeyValueStorage.SetDictionary(ProductKeyPrefix + Identifier, saved);
			var productKeys = KeyValueStorage.GrabList(ProductListKey);
			Value key = ProductKeyPrefix + Identifier;
			foreach (var listed in productKeys)
			{
				if (listed.Equals(key))
				{
					return true;
				}
			}
			productKeys.Add(key);
			return true;
		}

		/// <summary>
		/// The product's definition, in the form Load takes.
		/// </summary>
		public Dictionary<string, object> Save()
		{
			var properties = new Dictionary<string, object>();
			foreach (var property in Properties)
			{
				properties[property.Key] = property.Value;
			}
			var purchasings = new List<object>();
			foreach (var purchasing in ProductPurchasing)
			{
				var entry = new Dictionary<string, object>();
				entry["name"] = purchasing.Name;
				foreach (StoreType store in System.Enum.GetValues(typeof(StoreType)))
				{
					if (purchasing[store] != null)
					{
						entry[store.ToString()] = purchasing[store];
					}
				}
				purchasings.Add(entry);
			}
			var definition = new Dictionary<string, object>();
			definition[IdentifierKey] = Identifier;
			definition["class"] = GetType().Name;
			definition["category"] = Category;
			definition["consumable"] = Consumable;
			definition["subscription"] = Subscription;
			definition["properties"] = properties;
			definition["purchasing"] = purchasings;
			return definition;
		}

		public Purchasing GetPurchasingByName(string purchasingName)
		{
			return ProductPurchasing.Find(p => p.Name == purchasingName);
		}

		public Purchasing GetPurchasingFromPurchaseProductIdentifier(string productIdentifier)
		{
			return ProductPurchasing.Find(p => p.ProductIdentifier == productIdentifier);
		}

		/// <summary>
		/// The store has reported the product bought.
		/// </summary>
		public void CountPurchase()
		{
			PurchaseCount++;
			KeyValueStorage.SetValue(PurchaseCountKeyPrefix + Identifier, PurchaseCount);
		}

		bool Apply(IDictionary<string, object> definition)
		{
			object value;
			if (!definition.TryGetValue("purchasing", out value) || !(value is IList))
			{
				return false;
			}
			var purchasings = new List<Purchasing>();
			foreach (var item in (IList)value)
			{
				var entry = item as IDictionary<string, object>;
				if (entry == null || !entry.ContainsKey("name"))
				{
					continue;
				}
				var purchasing = new Purchasing((string)entry["name"]);
				foreach (StoreType store in System.Enum.GetValues(typeof(StoreType)))
				{
					object storeIdentifier;
					if (entry.TryGetValue(store.ToString(), out storeIdentifier))
					{
						purchasing[store] = storeIdentifier as string;
					}
				}
				purchasings.Add(purchasing);
			}
			ProductPurchasing = purchasings;

			Properties = new Dictionary<string, string>();
			if (definition.TryGetValue("properties", out value) && value is IDictionary<string, object>)
			{
				foreach (var property in (IDictionary<string, object>)value)
				{
					Properties[property.Key] = property.Value == null ? null : property.Value.ToString();
				}
			}
			Category = definition.TryGetValue("category", out value) ? value as string : null;
			Consumable = definition.TryGetValue("consumable", out value) && value is bool && (bool)value;
			Subscription = definition.TryGetValue("subscription", out value) && value is bool && (bool)value;
			return true;
		}

		/// <summary>
		/// A definition (dictionaries, lists and plain values) as a stored value, and back.
		/// </summary>
		static Value ToValue(object value)
		{
			if (value is IDictionary<string, object>)
			{
				var items = new List<KeyValuePair<string, Value>>();
				foreach (var pair in (IDictionary<string, object>)value)
				{
					items.Add(new KeyValuePair<string, Value>(pair.Key, ToValue(pair.Value)));
				}
				return new DictionaryValue(items);
			}
			if (value is IList)
			{
				var items = new List<Value>();
				foreach (var item in (IList)value)
				{
					items.Add(ToValue(item));
				}
				return new ListValue(items);
			}
			return new Value(value);
		}

		static object FromValue(Value value)
		{
			if (value is DictionaryValue)
			{
				var result = new Dictionary<string, object>();
				foreach (var pair in (DictionaryValue)value)
				{
					result[pair.Key] = FromValue(pair.Value);
				}
				return result;
			}
			if (value is ListValue)
			{
				var result = new List<object>();
				foreach (var item in (ListValue)value)
				{
					result.Add(FromValue(item));
				}
				return result;
			}
			return value.Raw;
		}
	}
}
