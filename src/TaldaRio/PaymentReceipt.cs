/*
 * Carries a pending store product with the buyer's id, the retry count and the last error; Id,
 * Receipt and TransactionID read straight from the product.
 */
using UnityEngine.Purchasing;

namespace TaldaRio
{
    /// <summary>
    /// A purchase the store has completed but the server has not validated yet.
    /// </summary>
    public class PaymentReceipt
    {
        public Product PendingProduct { get; private set; }
        public long UserId { get; private set; }
        public int Attempts { get; private set; }
        public string Error { get; private set; }

        public PaymentReceipt(Product product, long userId, int attempts, string error)
        {
            PendingProduct = product;
            UserId = userId;
            Attempts = attempts;
            Error = error;
        }

        /// <summary>
        /// These need PendingProduct to be non-null.
        /// </summary>
        public string Id { get { return PendingProduct.definition.id; } }

        public string Receipt { get { return PendingProduct.receipt; } }

        public string TransactionID { get { return PendingProduct.transactionID; } }

        public bool IsValidUser
        {
            // Compares with the current GameClient's user; the NoSpawn arity never creates
            // GameClient, so it must already exist.
            get { return UserId == PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser; }
        }

        public void IncrementAttempts(string error)
        {
            // Records one more failed attempt together with its latest error.
            Attempts++;
            Error = error;
        }
    }
}
