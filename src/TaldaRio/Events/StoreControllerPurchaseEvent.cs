namespace TaldaRio.Events
{
    /// <summary>
    /// The end of a purchase started from a payment zone.
    /// </summary>
    public abstract class StoreControllerPurchaseEvent : IEvent
    {
        public PaymentReceipt Receipt { get; private set; }
        public PaymentZone PaymentZone { get; private set; }

        protected StoreControllerPurchaseEvent(PaymentReceipt receipt, PaymentZone paymentZone)
        {
            Receipt = receipt;
            PaymentZone = paymentZone;
        }
    }
}
