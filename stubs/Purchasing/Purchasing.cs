// Stand-in for the in-app billing service (UnityEngine.Purchasing): prices from catalog.json, every purchase answers unpaid unless a test pays it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable }
	public enum PurchaseProcessingResult { Complete }
	public enum InitializationFailureReason { NoProductsAvailable }
	public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }

	public static class GooglePlay { public const string Name = "GooglePlay"; }
	public static class AppleAppStore { public const string Name = "AppleAppStore"; }

	public interface IPurchasingModule { }
	public interface IExtensionProvider { }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	/// <summary>Store-specific ids of one product, keyed by store name.</summary>
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		internal readonly Dictionary<string, string> mIds = new Dictionary<string, string>();

		public void Add(string id, params string[] stores) { foreach (string store in stores) mIds[store] = id; }

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return mIds.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> mProducts = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			string storeId;
			if (storeIDs == null || !storeIDs.mIds.TryGetValue(GooglePlay.Name, out storeId)) storeId = id;
			mProducts.Add(new ProductDefinition { id = id, storeSpecificId = storeId });
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
		public string storeSpecificId { get; internal set; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
		public decimal localizedPrice { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		internal readonly List<Product> mAll = new List<Product>();

		public Product WithID(string id) { return mAll.FirstOrDefault(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}

	public static class UnityPurchasing
	{
		static IStoreListener sListener;
		static Store sStore;

		class Store : IStoreController, IExtensionProvider
		{
			public ProductCollection products { get; } = new ProductCollection();

			/// <summary>Nobody pays here: the purchase is answered unpaid on the next frame.</summary>
			public void InitiatePurchase(Product product)
			{
				Debug.Log("[Purchasing] InitiatePurchase " + product.definition.storeSpecificId);
				IStoreListener listener = sListener;
				Engine.NextFrame(() => listener.OnPurchaseFailed(product, product.availableToPurchase ? PurchaseFailureReason.PaymentDeclined : PurchaseFailureReason.ProductUnavailable));
			}
		}

		/// <summary>Reads the store's catalogue (Purchasing/catalog.json next to the program) and answers on the next frame.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Engine.NextFrame(() =>
			{
				string path = Path.Combine(AppContext.BaseDirectory, "Purchasing", "catalog.json");
				JObject catalog = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
				var prices = catalog["products"] as JObject ?? new JObject();
				string currency = (string)catalog["currency"] ?? "USD", symbol = (string)catalog["symbol"] ?? "";
				var store = new Store();
				foreach (ProductDefinition d in builder.mProducts)
				{
					JToken price = prices[d.storeSpecificId];
					decimal value = price == null ? 0m : (decimal)price;
					store.products.mAll.Add(new Product
					{
						definition = d,
						availableToPurchase = price != null,
						metadata = new ProductMetadata { localizedPrice = value, isoCurrencyCode = currency, localizedPriceString = price == null ? "" : symbol + value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) }
					});
				}
				if (!store.products.mAll.Any(p => p.availableToPurchase))
				{
					Debug.Log("[Purchasing] no products available");
					listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
					return;
				}
				sListener = listener;
				sStore = store;
				listener.OnInitialized(store, store);
			});
		}

		/// <summary>Test hook only (nothing in the game or its settings reaches it): the store reports the product as paid,
		/// and the listener's ProcessPurchase runs now.</summary>
		public static PurchaseProcessingResult TestPay(string productId)
		{
			Product product = sStore == null ? null : sStore.products.WithID(productId);
			if (product == null) throw new InvalidOperationException("Billing is not initialised or has no product " + productId);
			product.receipt = new JObject { ["Store"] = GooglePlay.Name, ["TransactionID"] = Guid.NewGuid().ToString("N"), ["Payload"] = product.definition.storeSpecificId }.ToString(Newtonsoft.Json.Formatting.None);
			Debug.Log("[Purchasing] test pays " + productId);
			return sListener.ProcessPurchase(new PurchaseEventArgs(product));
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception { }
}
