// Stand-in for Unity IAP 1.x receipt validation (UnityEngine.Purchasing.Security) and the obfuscator's generated
// GooglePlayTangle/AppleTangle: the validator accepts only receipts the stand-in store issued.
using System;

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
        string productID { get; }
        DateTime purchaseDate { get; }
        string transactionID { get; }
    }

    internal class StandInReceipt : IPurchaseReceipt
    {
        public StandInReceipt(string productID, DateTime purchaseDate, string transactionID)
        {
            this.productID = productID;
            this.purchaseDate = purchaseDate;
            this.transactionID = transactionID;
        }

        public string productID { get; }
        public DateTime purchaseDate { get; }
        public string transactionID { get; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    public class CrossPlatformValidator
    {
        /// <summary>
        /// The keys and bundle id are ignored here, and no signature is checked; Unity's validator
        /// verifies each receipt against them.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            if (!StandInStore.Issued.TryGetValue(unityIAPReceipt, out IPurchaseReceipt receipt))
            {
                throw new IAPSecurityException("Receipt not issued by the store");
            }
            return new[] { receipt };
        }
    }

    public static class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public static class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }
}
