/*
 * Hands the receipt and payment zone unchanged to the shared base class.
 */
namespace TaldaRio.Events
{
    public class StoreControllerOnPurchaseSuccessEvent : StoreControllerPurchaseEvent
    {
        public StoreControllerOnPurchaseSuccessEvent(PaymentReceipt receipt, PaymentZone paymentZone) : base(receipt, paymentZone) { }
    }
}
