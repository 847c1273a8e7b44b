// Stand-in for the in-app billing service (UnityEngine.Purchasing). The store knows the products
// it is initialised with and answers at once. A purchase fails (PurchaseFailureReason.Unknown)
// unless a test has set PurchasingStandIn.PayNextPurchase; then that one purchase is paid and
// handed to ProcessPurchase with a receipt. A purchase left Pending stays in the store until
// ConfirmPendingPurchase, and is handed over again when the store is next initialised.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	/// <summary>The stand-in's own switch; only a test sets it.</summary>
	public static class PurchasingStandIn
	{
		/// <summary>When true, the next purchase is paid; it is reset by that purchase.</summary>
		public static bool PayNextPurchase;
	}

	/// <summary>
	/// Only Consumable is defined in this stub; Unity's ProductType also has NonConsumable and
	/// Subscription.
	/// </summary>
	public enum ProductType
	{
		Consumable
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public enum PurchaseFailureReason
	{
		ProductUnavailable,
		Unknown
	}

	public enum InitializationFailureReason
	{
		NoProductsAvailable
	}

	public interface IPurchasingModule
	{
	}

	public interface IExtensionProvider
	{
	}

	public interface IStoreListener
	{
		void OnInitialized (IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed (InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs e);
		void OnPurchaseFailed (Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase (Product product);
		void InitiatePurchase (string productId);
		void ConfirmPendingPurchase (Product product);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static readonly StandardPurchasingModule instance = new StandardPurchasingModule ();

		public static StandardPurchasingModule Instance ()
		{
			return instance;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> definitions = new List<ProductDefinition> ();

		/// <summary>
		/// The modules are ignored in this stub, whereas Unity's builder takes its store
		/// configuration from them.
		/// </summary>
		public static ConfigurationBuilder Instance (IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder ();
		}

		public ConfigurationBuilder AddProduct (string id, ProductType type)
		{
			definitions.RemoveAll (d => d.id == id);
			definitions.Add (new ProductDefinition (id, type));
			return this;
		}
	}

	public class ProductDefinition
	{
		public ProductDefinition (string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}

		public string id { get; private set; }
		public ProductType type { get; private set; }
	}

	/// <summary>The store has no price list of its own, so the price string is empty.</summary>
	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; } = string.Empty;
	}

	public class Product
	{
		internal Product (ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata ();
			// Every product is available from the start here; in Unity, availableToPurchase is
			// true only for products the store returned.
			availableToPurchase = true;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }

		public override string ToString ()
		{
			return "[Product " + definition.id + "]";
		}
	}

	public class ProductCollection
	{
		private readonly List<Product> products;

		internal ProductCollection (List<Product> products)
		{
			this.products = products;
		}

		public Product[] all {
			get { return products.ToArray (); }
		}

		public Product WithID (string id)
		{
			return products.Find (p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs (Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}

	public static class UnityPurchasing
	{
		/// <summary>Paid purchases not yet confirmed: product id and transaction id.</summary>
		private static readonly List<KeyValuePair<string, string>> pending = new List<KeyValuePair<string, string>> ();

		public static void Initialize (IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.definitions.Count == 0) {
				listener.OnInitializeFailed (InitializationFailureReason.NoProductsAvailable);
				return;
			}
			StoreController controller = new StoreController (listener, builder.definitions);
			listener.OnInitialized (controller, controller);
			foreach (KeyValuePair<string, string> p in pending.ToArray ()) {
				Product product = controller.products.WithID (p.Key);
				if (product != null) {
					controller.Deliver (product, p.Value);
				}
			}
		}

		private class StoreController : IStoreController, IExtensionProvider
		{
			private readonly IStoreListener listener;

			public StoreController (IStoreListener listener, List<ProductDefinition> definitions)
			{
				this.listener = listener;
				products = new ProductCollection (definitions.ConvertAll (d => new Product (d)));
			}

			public ProductCollection products { get; private set; }

			public void InitiatePurchase (string productId)
			{
				InitiatePurchase (products.WithID (productId));
			}

			public void InitiatePurchase (Product product)
			{
				if (product == null) {
					listener.OnPurchaseFailed (null, PurchaseFailureReason.ProductUnavailable);
					return;
				}
				if (!PurchasingStandIn.PayNextPurchase) {
					listener.OnPurchaseFailed (product, PurchaseFailureReason.Unknown);
					return;
				}
				PurchasingStandIn.PayNextPurchase = false;
				string transactionId = Guid.NewGuid ().ToString ("N");
				pending.Add (new KeyValuePair<string, string> (product.definition.id, transactionId));
				Deliver (product, transactionId);
			}

			internal void Deliver (Product product, string transactionId)
			{
				product.transactionID = transactionId;
				// The receipt keeps Unity's JSON shape of Store, TransactionID and Payload, but
				// here the Payload is just the product id, not a store's receipt.
				product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + transactionId + "\",\"Payload\":\"" + product.definition.id + "\"}";
				if (listener.ProcessPurchase (new PurchaseEventArgs (product)) == PurchaseProcessingResult.Complete) {
					ConfirmPendingPurchase (product);
				}
			}

			public void ConfirmPendingPurchase (Product product)
			{
				if (product != null) {
					pending.RemoveAll (p => p.Value == product.transactionID);
				}
			}
		}
	}
}
