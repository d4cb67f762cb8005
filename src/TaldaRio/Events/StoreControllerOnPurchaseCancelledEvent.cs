/*
 * Passes the receipt and payment zone unchanged to the shared base class.
 */
namespace TaldaRio.Events
{
    public class StoreControllerOnPurchaseCancelledEvent : StoreControllerPurchaseEvent
    {
        public StoreControllerOnPurchaseCancelledEvent(PaymentReceipt receipt, PaymentZone paymentZone) : base(receipt, paymentZone) { }
    }
}
