/*
 * Connects the game to Unity IAP by acting as its store listener. Init registers the product SKUs
 * and starts initialization; Unity then calls OnInitialized or OnInitializeFailed, and both report
 * through OnStoreInitialized. Once the controller and extensions are stored, BuyProduct starts a
 * purchase. Its outcome comes back through ProcessPurchase or OnPurchaseFailed, and each reports
 * through OnPurchaseComplete. ProcessPurchase checks the receipt locally with
 * CrossPlatformValidator before it reports success. Products, GetProduct, BuyProduct and
 * RestorePurchases check IsInitialized first and return null, or log and return, while the store
 * is not ready.
 */
using UnityEngine;
using System;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace TaldaRio
{
    using Product = UnityEngine.Purchasing.Product;

    public class UnityIAP : IStoreListener
    {
        /// <summary>
        /// Set only by OnInitialized, so it stays null until the store has finished initializing.
        /// </summary>
        private IStoreController storeController;
        private IExtensionProvider storeExtensionProvider;
        /// <summary>
        /// Receives a success flag, the product and a failure reason; on success the reason is
        /// Unknown and means nothing.
        /// </summary>
        public System.Action<bool, Product, PurchaseFailureReason> OnPurchaseComplete;
        /// <summary>
        /// Raised with the registered products on success, and with an empty array when
        /// initialization fails.
        /// </summary>
        public System.Action<Product[]> OnStoreInitialized;

        private static System.Action<bool> purchaseCallback;

        /// <summary>
        /// Null, not an empty array, until the store is initialized.
        /// </summary>
        public Product[] Products
        {
            get
            {
                return (IsInitialized() == false ? null : storeController.products.all);
            }
        }

        /// <summary>
        /// Returns this so callers can chain. Initialization finishes asynchronously, so products
        /// are not available yet when this returns.
        /// </summary>
        public UnityIAP Init(StoreSKUManager.StoreProductDefinition[] productDefinitions)
        {
            if (IsInitialized())
            {
                PSLog.D(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format("Already initialized, returning current instance."));
                return this;
            }

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (var productDefinition in productDefinitions)
            {
                builder.AddProduct(productDefinition.sku, productDefinition.type);
                PSLog.L(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format("Adding product {0} of type {1}", productDefinition.sku, productDefinition.type));
            }

            UnityPurchasing.Initialize(this, builder);

            return this;
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            storeController = controller;
            storeExtensionProvider = extensions;

            Product[] registeredProducts = controller.products.all;
            if (OnStoreInitialized != null)
            {
                OnStoreInitialized(registeredProducts);
            }

            // The loop over products runs only when the category is enabled, so no per-product
            // formatting happens otherwise.
            if (PSLog.IsEnabled(CommonLogCategories.StoreSKUs))
            {
                foreach (Product product in registeredProducts)
                {
                    PSLog.L(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format("Registered product: {0}", product.definition.id));
                }
            }
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            PSLog.E(CommonLogCategories.Store).Invoke(PSLog.Format("Initialization failed reason:{0}", error));
            // avoid flows blocking
            OnStoreInitialized(new Product[0]);
        }

        public bool IsInitialized()
        {
            // Only say we are initialized if both the Purchasing references are set.
            return (storeController != null) && (storeExtensionProvider != null) && (storeController.products != null);
        }

        /// <summary>
        /// WithID returns null for an SKU that was not registered in Init, so callers must check
        /// the result.
        /// </summary>
        public Product GetProduct(string sku)
        {
            PSLog.L(CommonLogCategories.StoreSKUs).Invoke(PSLog.Format("GetProduct: sku: " + sku));
            return (IsInitialized() == false ? null : storeController.products.WithID(sku));
        }

        /// <summary>
        /// Only starts the purchase; the result arrives later through ProcessPurchase or
        /// OnPurchaseFailed. An unknown SKU or a product the store marks unavailable is only
        /// logged, and no callback fires.
        /// </summary>
        public void BuyProduct(string sku)
        {
            if (IsInitialized() == false)
            {
                PSLog.E(CommonLogCategories.Store).Invoke(PSLog.Format("Purchasing product FAIL. IAP not initialized: {0}", sku));
                return;
            }

            Product product = GetProduct(sku);
            if (product != null && product.availableToPurchase)
            {
                PSLog.L(CommonLogCategories.Store).Invoke(PSLog.Format("Purchasing product asynchronously: {0}", product.definition.id));
                storeController.InitiatePurchase(product);
            }
            else
            {
                PSLog.E(CommonLogCategories.Store).Invoke(PSLog.Format("Purchasing product FAIL. Product was not found or it is not available for purchase. {0}", sku));
            }
        }

        /// <summary>
        /// Does work only on iOS, where it asks the Apple extension to replay past transactions. On
        /// other platforms nothing is logged or called back once the initialization check passes.
        /// </summary>
        public void RestorePurchases()
        {
            if (IsInitialized() == false)
            {
                PSLog.E(CommonLogCategories.Store).Invoke(PSLog.Format("RestorePurchases FAIL. IAP not initialized."));
                return;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                PSLog.E(CommonLogCategories.Store).Invoke(PSLog.Format("Restore purchases started."));

                var apple = storeExtensionProvider.GetExtension<IAppleExtensions>();
                apple.RestoreTransactions((result) => {
                    PSLog.E(CommonLogCategories.Store).Invoke(PSLog.Format("Restoring purchase result: {0}", result));
                    // pending purchases are received on ProcessPurchase method
                });
            }
        }

        /// <summary>
        /// Finishes a purchase that ProcessPurchase left Pending. It calls the controller directly,
        /// so Init must already have completed.
        /// </summary>
        public void ConfirmPendingPurchase(Product product)
        {
            storeController.ConfirmPendingPurchase(product);
        }

        /// <summary>
        /// Pending keeps the transaction open so the store delivers it again later, and Complete
        /// closes it. A null receipt and the three specific validation failures return Pending; any
        /// other exception and a validated receipt return Complete. Every path reports once through
        /// OnPurchaseComplete, with true only after validation succeeds.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent)
        {
            PSLog.L(CommonLogCategories.Store).Invoke(PSLog.Format("Processing purchase product: {0}", purchaseEvent.purchasedProduct.definition.id));

            // after extra validation, unlock the purchase
            CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);
            try
            {
                if (purchaseEvent.purchasedProduct.receipt == null)
                {
                    Debug.Log(":UnityIAP: Trying to validate a product with a null receipt. Aborting!");
                    if (OnPurchaseComplete != null)
                    {
                        OnPurchaseComplete(false, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
                    }

                    return PurchaseProcessingResult.Pending;
                }
                Debug.Log(string.Format(":UnityIAP: About to validate receipt: {0}", purchaseEvent.purchasedProduct.receipt));
                // Validate throws on a bad or unreadable receipt, so reaching the loop means the
                // receipt passed; the returned receipts are only logged.
                var result = validator.Validate(purchaseEvent.purchasedProduct.receipt);
                PSLog.L(CommonLogCategories.Store).Invoke(PSLog.Format("Receipt is valid. Contents:"));
                foreach (IPurchaseReceipt productReceipt in result)
                {
                    PSLog.L(CommonLogCategories.Store).Invoke(PSLog.Format("{0}", productReceipt.productID));
                    PSLog.L(CommonLogCategories.Store).Invoke(PSLog.Format("{0}", productReceipt.purchaseDate));
                    PSLog.L(CommonLogCategories.Store).Invoke(PSLog.Format("{0}", productReceipt.transactionID));
                }
            }
            catch (IAPSecurityException ex)
            {
                PSLog.E(CommonLogCategories.Store).Invoke(PSLog.Format("Invalid receipt, not unlocking content: {0}", ex.ToString()));

                if (OnPurchaseComplete != null)
                {
                    OnPurchaseComplete(false, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
                }

                return PurchaseProcessingResult.Pending;
            }
            catch (System.FormatException ex)
            {
                PSLog.E(CommonLogCategories.Store).Invoke(PSLog.Format("Invalid receipt (not base64), not unlocking content: {0}", ex.ToString()));

                if (OnPurchaseComplete != null)
                {
                    OnPurchaseComplete(false, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
                }

                return PurchaseProcessingResult.Pending;
            }

            catch (IndexOutOfRangeException ex)
            {
                PSLog.E(CommonLogCategories.Store).Invoke(PSLog.Format("Invalid receipt (out of range internal), not unlocking content: {0}", ex.ToString()));

                if (OnPurchaseComplete != null)
                {
                    OnPurchaseComplete(false, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
                }

                return PurchaseProcessingResult.Pending;
            }
            catch (Exception ex)
            {
                PSLog.E(CommonLogCategories.Store).Invoke(PSLog.Format("Invalid receipt (Unknown), not unlocking content: {0}", ex.ToString()));

                if (OnPurchaseComplete != null)
                {
                    OnPurchaseComplete(false, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
                }

                return PurchaseProcessingResult.Complete;
            }

            if (OnPurchaseComplete != null)
            {
                OnPurchaseComplete(true, purchaseEvent.purchasedProduct, PurchaseFailureReason.Unknown);
            }

            // Indicate we have handled this purchase, we will not be informed of it again.
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Called by Unity IAP for store-side failures such as a user cancelling. Unlike
        /// ProcessPurchase, it passes on the store's own reason.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            PSLog.E(CommonLogCategories.Store).Invoke(PSLog.Format(":UnityIAP: Purchasing product FAIL. Product: {0}, FailureReason: {1}", product.definition.id, failureReason));

            if (OnPurchaseComplete != null)
            {
                OnPurchaseComplete(false, product, failureReason);
            }
        }
    }
}
