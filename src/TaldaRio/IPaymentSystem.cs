/*
 * The self-referencing constraints pair each payment system with its own product type, so
 * BeginPurchase takes only products declared for that system.
 */
namespace TaldaRio
{
    public interface IPaymentSystem<TPaymentSystem, TProduct>
        where TPaymentSystem : IPaymentSystem<TPaymentSystem, TProduct>
        where TProduct : IProduct<TPaymentSystem, TProduct>
    {
        void BeginPurchase(TProduct product, PaymentZone zone, StoreController.StorePurchaseCallback callback);
    }
}
