// Stands in for the Unity engine's in-app purchasing (UnityEngine.Purchasing): a store that answers
// unpaid. Every purchase fails with PaymentDeclined unless a test's own call approves it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; } = "";
        public string isoCurrencyCode { get; internal set; } = "";
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        /// <summary>
        /// Always true in this stub, while in Unity IAP it depends on what the store reports for
        /// the product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] all) { this.all = all; }

        public Product[] all { get; private set; }

        public Product WithID(string id) { return Array.Find(all, p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }

        public Product purchasedProduct { get; private set; }
    }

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
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type) { products.Add(new ProductDefinition(id, type)); return this; }
    }

    public static class UnityPurchasing
    {
        private static readonly HashSet<string> approved = new HashSet<string>();

        /// <summary>For tests only: the next purchase of productId is paid and reaches ProcessPurchase.</summary>
        public static void ApprovePurchaseForTests(string productId) { approved.Add(productId); }

        internal static void ResetForTests() { approved.Clear(); }

        /// <summary>Answers OnInitialized at once with the builder's products.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Product[] all = builder.products.ConvertAll(d => new Product(d)).ToArray();
            Store store = new Store(listener, new ProductCollection(all));
            listener.OnInitialized(store, store);
        }

        private sealed class Store : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;

            public Store(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(string productId)
            {
                Product p = products.WithID(productId);
                if (p == null) { listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, ProductType.Consumable)), PurchaseFailureReason.ProductUnavailable); return; }
                InitiatePurchase(p);
            }

            public void InitiatePurchase(Product product)
            {
                if (!approved.Remove(product.definition.id)) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
                product.transactionID = Guid.NewGuid().ToString("N");
                product.receipt = "{\"Store\":\"TestStore\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"{}\"}";
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            /// <summary>
            /// Does nothing in this stub, so a Pending result from ProcessPurchase is never held or
            /// finished, unlike Unity IAP, where this call completes the pending transaction.
            /// </summary>
            public void ConfirmPendingPurchase(Product product) { }

            /// <summary>
            /// Gives the default, null for reference types, for every extension type in this stub,
            /// while Unity IAP hands back the store's extension objects.
            /// </summary>
            public T GetExtension<T>() where T : IStoreExtension { return default(T); }
        }
    }
}
