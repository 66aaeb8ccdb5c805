// Stands in for Unity IAP (UnityEngine.Purchasing): a store that lists the products but answers every purchase unpaid.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable }

	public enum PurchaseProcessingResult { Complete }

	public enum PurchaseFailureReason { UserCancelled = 4, PaymentDeclined = 5 }

	public enum InitializationFailureReason { PurchasingUnavailable }

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product, string payload);
	}

	public interface IStoreExtension { }

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public class AppleAppStore { public const string Name = "AppleAppStore"; }

	public class GooglePlay { public const string Name = "GooglePlay"; }

	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> storeIds = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (var store in stores)
				storeIds[store] = id;
		}

		internal string For(string store)
		{
			string id;
			return storeIds.TryGetValue(store, out id) ? id : null;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return storeIds.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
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
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
	}

	public class ProductCollection
	{
		internal readonly List<Product> list = new List<Product>();

		public Product[] all { get { return list.ToArray(); } }

		public Product WithID(string id)
		{
			return list.Find(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
		public Product purchasedProduct { get; private set; }
	}

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }

		// Purchases a test has set through (product id -> Google Play receipt fields); nothing else fills this.
		static readonly Dictionary<string, string[]> delivered = new Dictionary<string, string[]>();

		/// <summary>
		/// Test hook: the next purchase of productId succeeds, with a receipt holding these package name and token.
		/// Without this call every purchase fails with PaymentDeclined.
		/// </summary>
		public static void DeliverNextPurchase(string productId, string packageName, string purchaseToken)
		{
			lock (delivered)
				delivered[productId] = new[] { packageName, purchaseToken };
		}

		internal static string[] TakeDelivered(string productId)
		{
			lock (delivered)
			{
				string[] receipt;
				if (delivered.TryGetValue(productId, out receipt))
					delivered.Remove(productId);
				return receipt;
			}
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly ProductCollection products = new ProductCollection();

		/// <summary>
		/// The modules are ignored here; Unity IAP uses them to choose the store.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		/// <summary>
		/// The store-specific id is the Google Play one, or the product id, on every platform;
		/// Unity IAP takes the id listed for the store in use.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			// The store knows no prices; it gives the fixed ones Unity IAP's fake store gives.
			products.list.Add(new Product {
				definition = new ProductDefinition { id = id, storeSpecificId = storeIDs.For(GooglePlay.Name) ?? id },
				metadata = new ProductMetadata { localizedPriceString = "$0.01", localizedPrice = 0.01m },
				availableToPurchase = true,
			});
			return this;
		}
	}

	public abstract class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			// OnInitialized is called before Initialize returns and OnInitializeFailed never is;
			// Unity IAP answers later, once the store has replied.
			var store = new Store(listener, builder.products);
			listener.OnInitialized(store, store);
		}

		class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			readonly IStoreListener listener;

			public Store(IStoreListener listener, ProductCollection products)
			{
				this.listener = listener;
				this.products = products;
			}

			public ProductCollection products { get; private set; }

			public void InitiatePurchase(Product product, string payload)
			{
				var receipt = StandardPurchasingModule.TakeDelivered(product.definition.id);
				if (receipt == null)
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				// A Google Play receipt in Unity IAP's form: Payload, then json, then the purchase fields.
				string json = LitJson.JsonMapper.ToJson(new Dictionary<string, object> {
					{ "orderId", receipt[1] }, { "packageName", receipt[0] }, { "productId", product.definition.storeSpecificId },
					{ "purchaseState", 0 }, { "purchaseToken", receipt[1] }, { "developerPayload", payload ?? string.Empty } });
				string googlePayload = LitJson.JsonMapper.ToJson(new Dictionary<string, string> { { "json", json }, { "signature", string.Empty } });
				product.transactionID = receipt[1];
				product.receipt = LitJson.JsonMapper.ToJson(new Dictionary<string, string> {
					{ "Store", GooglePlay.Name }, { "TransactionID", receipt[1] }, { "Payload", googlePayload } });
				listener.ProcessPurchase(new PurchaseEventArgs(product));
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				return (T)(object)this;
			}

			public void RestoreTransactions(Action<bool> callback)
			{
				// Reports success at once and restores nothing, unlike Unity IAP, which asks the
				// App Store and passes each restored purchase to ProcessPurchase.
				callback(true);
			}
		}
	}
}
