/*
 * Routes Google Play and iTunes purchases to Unity IAP through the game's payment-system
 * interface. The public BeginPurchase only passes the product to the StoreController singleton.
 * The explicit interface BeginPurchase is the step that asks UnityIAP to buy the SKU, so Init must
 * set the UnityIAP instance before any purchase reaches it.
 */
namespace TaldaRio
{
    /// <summary>
    /// Google Play / iTunes purchases through Unity IAP. BeginPurchase goes through the StoreController checks, which then
    /// start the store purchase; the result comes back through UnityIAP to the StoreController.
    /// </summary>
    public class PlatformPayments : PersistentSingleton<PlatformPayments, HideInHierarchy>, IPaymentSystem<PlatformPayments, PlatformPayments.GenericProduct>
    {
        public class GenericProduct : IProduct<PlatformPayments, GenericProduct>
        {
            public readonly string sku;

            public GenericProduct(string sku)
            {
                this.sku = sku;
            }

            /// <summary>
            /// Two products are equal when their SKUs match, so a product built again from the same
            /// SKU finds the same entry in hashed collections; GetHashCode follows the same rule
            /// and gives 0 for a null SKU.
            /// </summary>
            public override bool Equals(object obj)
            {
                GenericProduct other = obj as GenericProduct;
                return other != null && other.sku == sku;
            }

            public override int GetHashCode()
            {
                return sku == null ? 0 : sku.GetHashCode();
            }
        }

        /// <summary>
        /// Set only by Init; the explicit BeginPurchase dereferences it without a check.
        /// </summary>
        private UnityIAP unityIap;

        public void Init(UnityIAP unityIap)
        {
            this.unityIap = unityIap;
        }

        public string GetProductPriceLabel(GenericProduct product)
        {
            return PersistentSingleton<StoreController, ReuseGameObject>.Instance.GetProductPriceLabel(product.sku);
        }

        public void BeginPurchase(GenericProduct product, PaymentZone zone, StoreController.StorePurchaseCallback callback)
        {
            PersistentSingleton<StoreController, ReuseGameObject>.Instance.BeginPurchase(this, product, zone, callback);
        }

        /// <summary>
        /// Reached only through an IPaymentSystem reference, which is how StoreController receives
        /// this object.
        /// </summary>
        void IPaymentSystem<PlatformPayments, GenericProduct>.BeginPurchase(GenericProduct product, PaymentZone zone, StoreController.StorePurchaseCallback callback)
        {
            unityIap.BuyProduct(product.sku);
        }
    }
}
