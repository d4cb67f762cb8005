/*
 * Passes the receipt and payment zone straight through to the shared base class.
 */
namespace TaldaRio.Events
{
    public class StoreControllerOnPurchaseFailedEvent : StoreControllerPurchaseEvent
    {
        public StoreControllerOnPurchaseFailedEvent(PaymentReceipt receipt, PaymentZone paymentZone) : base(receipt, paymentZone) { }
    }
}
