// Stand-in for the engine's in-app purchasing module (UnityEngine.Purchasing): no store is reached, so every purchase fails; only a test's own call completes one.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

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
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
    }

    // Store-specific product ids; the stand-in store uses the generic id.
    public class IDs { }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }

        /// <summary>
        /// The type is dropped and the store-specific id is always the id itself; Unity's
        /// definition keeps its type.
        /// </summary>
        public ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; }

        // Definitions are the same product when their ids match.
        public override bool Equals(object obj) { return obj is ProductDefinition d && d.id == id; }
        public override int GetHashCode() { return id == null ? 0 : id.GetHashCode(); }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; private set; }
        public string localizedTitle { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }

        public ProductMetadata(string priceString, string title, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString; localizedTitle = title; isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; private set; }
        public string receipt { get; private set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

        internal Product(ProductDefinition definition, string receipt)
        {
            this.definition = definition;
            // The stand-in store knows no prices.
            metadata = new ProductMetadata("$0.00", definition.id, "USD", 0m);
            // Every configured product is offered, where Unity marks as unavailable those the
            // store does not return.
            availableToPurchase = true;
            this.receipt = receipt;
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; private set; }
        internal ProductCollection(Product[] all) { this.all = all; }
        public Product WithID(string id) { return Array.Find(all, p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public class ConfigurationBuilder
    {
        public HashSet<ProductDefinition> products { get; private set; }
        ConfigurationBuilder() { products = new HashSet<ProductDefinition>(); }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type) { products.Add(new ProductDefinition(id, type)); return this; }
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) { return AddProduct(id, type); }
    }

    public static class UnityPurchasing
    {
        static IStoreListener s_Listener;
        static StandInStore s_Store;

        // Answers at once: the configured products, none bought and none with a receipt; no products is a failure.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
            var list = new List<Product>();
            foreach (var d in builder.products) list.Add(new Product(d, null));
            s_Listener = listener;
            s_Store = new StandInStore(new ProductCollection(list.ToArray()), listener);
            listener.OnInitialized(s_Store, s_Store);
        }

        /// <summary>Test-only: hands the initialized listener a completed purchase of the product with this id, carrying the given receipt. Nothing in the game calls it.</summary>
        public static PurchaseProcessingResult CompletePurchaseForTestOnly(string productId, string receipt)
        {
            // Needs a successful Initialize first and an id among the configured products; the
            // receipt goes to the listener unchanged and the listener's answer is returned.
            var definition = s_Store.products.WithID(productId).definition;
            return s_Listener.ProcessPurchase(new PurchaseEventArgs(new Product(definition, receipt)));
        }

        class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;
            public ProductCollection products { get; private set; }
            public StandInStore(ProductCollection products, IStoreListener listener) { this.products = products; this.listener = listener; }

            // There is no store to pay: every purchase fails.
            public void InitiatePurchase(Product product) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable); }

            public T GetExtension<T>() where T : IStoreExtension { return this is T t ? t : default(T); }

            // Nothing was ever bought, so restoring finds nothing.
            public void RestoreTransactions(Action<bool> callback) { callback(true); }
        }
    }
}
