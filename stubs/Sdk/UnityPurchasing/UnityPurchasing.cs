// Stands in for Unity IAP (UnityEngine.Purchasing): billing is not rebuilt. Initialize reports the builder's products as initialised (this stand-in store has no price list: prices read 0.00) and every purchase answers unpaid, as the buyer cancelling; only a test's own UnityPurchasing.TestApprovePurchase makes one pay.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription,
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown,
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
        Unknown,
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending,
    }

    public interface IPurchasingModule
    {
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public class ProductDefinition
    {
        public string id { get; }
        public ProductType type { get; }

        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            availableToPurchase = true;
            metadata = new ProductMetadata
            {
                localizedTitle = definition.id,
                localizedDescription = definition.id,
                localizedPrice = 0m,
                localizedPriceString = "0.00",
                isoCurrencyCode = "USD",
            };
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; }

        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        internal Product WithID(string id)
        {
            return Array.Find(all, p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }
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
        internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            m_products.RemoveAll(p => p.id == id);
            m_products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        private static readonly HashSet<string> s_approved = new HashSet<string>();

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in builder.m_products)
            {
                products.Add(new Product(definition));
            }
            StoreController controller = new StoreController(listener, new ProductCollection(products.ToArray()));
            NextFrameDispatcher.Post(() => listener.OnInitialized(controller, controller));
        }

        /// <summary>For a test only: the next purchase of this product is paid.</summary>
        public static void TestApprovePurchase(string productId)
        {
            lock (s_approved)
            {
                s_approved.Add(productId);
            }
        }

        internal static bool TakeApproval(string productId)
        {
            lock (s_approved)
            {
                return s_approved.Remove(productId);
            }
        }
    }

    internal sealed class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener m_listener;

        public ProductCollection products { get; }

        internal StoreController(IStoreListener listener, ProductCollection products)
        {
            m_listener = listener;
            this.products = products;
        }

        public void InitiatePurchase(string productId)
        {
            Product product = products.WithID(productId);
            if (product == null)
            {
                NextFrameDispatcher.Post(() => m_listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable));
            }
            else if (UnityPurchasing.TakeApproval(productId))
            {
                product.transactionID = Guid.NewGuid().ToString("N");
                NextFrameDispatcher.Post(() => m_listener.ProcessPurchase(new PurchaseEventArgs(product)));
            }
            else
            {
                NextFrameDispatcher.Post(() => m_listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled));
            }
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T extension ? extension : default(T);
        }

        public void RegisterPurchaseDeferredListener(Action<Product> callback)
        {
        }
    }

    internal sealed class NextFrameDispatcher : MonoBehaviour
    {
        private static readonly Queue<Action> s_pending = new Queue<Action>();
        private static NextFrameDispatcher s_instance;

        internal static void Post(Action action)
        {
            lock (s_pending)
            {
                s_pending.Enqueue(action);
            }
            if (s_instance == null)
            {
                GameObject go = new GameObject("SdkNextFrame");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<NextFrameDispatcher>();
            }
        }

        private void Update()
        {
            int count;
            lock (s_pending)
            {
                count = s_pending.Count;
            }
            // What an action posts runs in the next frame
            for (int i = 0; i < count; i++)
            {
                Action action;
                lock (s_pending)
                {
                    action = s_pending.Dequeue();
                }
                action();
            }
        }
    }
}
