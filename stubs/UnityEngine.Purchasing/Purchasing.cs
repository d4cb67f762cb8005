// Stand-in for Unity IAP 1.x (UnityEngine.Purchasing), a billing stand-in: initialisation succeeds with the products the
// game defines, each priced "$0.99"; every purchase fails as PaymentDeclined unless a test sets UnityPurchasing.StandInFailureReason.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata { localizedPriceString = "$0.99" };
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true here; Unity IAP sets it to false for a product the store cannot sell.
        /// </summary>
        public bool availableToPurchase => true;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        public Product[] all { get; }

        public Product WithID(string id)
        {
            return all.FirstOrDefault(product => product.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            // The module is ignored here; Unity IAP uses it to choose and configure the stores.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // Test-only switch: the outcome of every purchase; null lets purchases go through with a receipt this store issues.
        public static PurchaseFailureReason? StandInFailureReason = PurchaseFailureReason.PaymentDeclined;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener, builder.Products.Select(definition => new Product(definition)).ToArray());
            // Initialisation completes synchronously here, inside Initialize; in Unity IAP it is
            // asynchronous and OnInitialized or OnInitializeFailed is called later.
            listener.OnInitialized(store, store);
        }
    }

    internal class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        // Receipts this store issued, by receipt text: what the stand-in validator accepts.
        internal static readonly Dictionary<string, Security.IPurchaseReceipt> Issued = new Dictionary<string, Security.IPurchaseReceipt>();

        private readonly IStoreListener listener;

        public StandInStore(IStoreListener listener, Product[] products)
        {
            this.listener = listener;
            this.products = new ProductCollection(products);
        }

        public ProductCollection products { get; }

        // The platform's purchase dialog covers the game meanwhile: its answer comes two frames later, when the game's own
        // "purchasing" popup is up.
        public void InitiatePurchase(Product product)
        {
            var failureReason = UnityPurchasing.StandInFailureReason;
            PlayerLoop.Later(2, () => Answer(product, failureReason));
        }

        private void Answer(Product product, PurchaseFailureReason? failureReason)
        {
            if (failureReason.HasValue)
            {
                listener.OnPurchaseFailed(product, failureReason.Value);
                return;
            }

            product.transactionID = Guid.NewGuid().ToString("N");
            product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + product.definition.id + "\"}";
            Issued[product.receipt] = new Security.StandInReceipt(product.definition.id, DateTime.UtcNow, product.transactionID);
            // ProcessPurchase's result is ignored here, so returning Pending leaves nothing
            // pending; in Unity IAP a Pending purchase stays open until ConfirmPendingPurchase is
            // called.
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        /// <summary>
        /// Empty here; in Unity IAP this call completes a transaction that ProcessPurchase left
        /// Pending.
        /// </summary>
        public void ConfirmPendingPurchase(Product product)
        {
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return (T)(object)this;
        }

        // The stand-in store sells only what the game buys and confirms at once: nothing to restore.
        public void RestoreTransactions(Action<bool> callback)
        {
            callback(true);
        }
    }
}
