/*
 * Handles a campaign payment command by reading paymentUid from the command content and, if it is
 * present, starting a platform purchase of a generic product with that id, with no zone and the
 * shared purchase callback.
 */
using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public static partial class CampaignCommandProcessor
    {
        /// <summary>
        /// Starts the purchase of the pack the campaign offers.
        /// </summary>
        private static void ProcessPayment(Hashtable content, Hashtable data)
        {
            string paymentUid = content.GetString("paymentUid", string.Empty);
            // A missing or empty paymentUid only logs a warning, and nothing is bought.
            if (paymentUid.IsEmpty())
            {
                PSLog.W(CommonLogCategories.Campaigns)(PSLog.Format("Payment command without paymentUid"));
                return;
            }

            PlatformPayments.Instance.BeginPurchase(new PlatformPayments.GenericProduct(paymentUid), PaymentZone.NONE, PurchaseCommonSucceedCallback);
        }
    }
}
