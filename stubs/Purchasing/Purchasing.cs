// Plain stand-in for Unity IAP (UnityEngine.Purchasing): no store here, and it answers unpaid.
// Initialize hands the listener a controller with the configured products; InitiatePurchase ends in
// OnPurchaseFailed. Only a test's own call may hand the listener a purchase (ProcessPurchase).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Purchases never charge: initialization succeeds at once with the configured products, and
    /// every purchase fails with PaymentDeclined.
    /// </summary>
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IPurchasingModule { }
    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, ProductType type) { this.id = storeSpecificId = id; this.type = type; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public bool availableToPurchase => true;
        public Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        class Store : IStoreController, IExtensionProvider
        {
            internal IStoreListener listener;
            public ProductCollection products { get; } = new ProductCollection();
            public void InitiatePurchase(Product product)
            {
                Console.WriteLine($"[store] purchase of {product.definition.id}: not paid");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
            /// <summary>
            /// Every extension comes back null here, IAppleExtensions included, so
            /// RestoreTransactions cannot be called, where Unity IAP returns the extension on its
            /// platform.
            /// </summary>
            public T GetExtension<T>() where T : IStoreExtension => default;
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store { listener = listener };
            store.products.all.AddRange(builder.products.Select(d => new Product(d)));
            Console.WriteLine($"[store] products: {string.Join(", ", builder.products.Select(p => p.id))}");
            // OnInitialized runs before Initialize returns, where Unity IAP calls it later, once
            // the store answers.
            listener.OnInitialized(store, store);
        }
    }
}
