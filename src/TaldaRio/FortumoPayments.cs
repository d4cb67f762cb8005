/*
 * The public BeginPurchase hands the purchase to the StoreController instance, passing this object
 * as the payment system. The explicit interface BeginPurchase asks the Fortumo plugin to pay for
 * the coins pack and turns its true or false answer into StoreController's completed or failed
 * result. Init only starts the plugin.
 */
using Fortumo;

namespace TaldaRio
{
    /// <summary>
    /// Carrier billing (Fortumo) of a coins pack; the game host credits the coins when Fortumo reports the payment.
    /// </summary>
    public class FortumoPayments : PersistentSingleton<FortumoPayments, HideInHierarchy>, IPaymentSystem<FortumoPayments, FortumoPayments.Coins>
    {
        public class Coins : IProduct<FortumoPayments, Coins>
        {
            /// <summary>
            /// The product name sent to FortumoPlugin.Pay.
            /// </summary>
            public const string NAME = "coins";
        }

        public void Init()
        {
            FortumoPlugin.Init();
        }

        public void BeginPurchase(Coins product, PaymentZone zone, StoreController.StorePurchaseCallback callback)
        {
            PersistentSingleton<StoreController, ReuseGameObject>.Instance.BeginPurchase(this, product, zone, callback);
        }

        void IPaymentSystem<FortumoPayments, Coins>.BeginPurchase(Coins product, PaymentZone zone, StoreController.StorePurchaseCallback callback)
        {
            // The callback's second argument is always null here.
            FortumoPlugin.Pay(Coins.NAME, paid => callback(paid ? StoreController.RESULT_COMPLETED : StoreController.RESULT_FAILED, null));
        }
    }
}
