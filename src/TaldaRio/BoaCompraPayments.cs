/*
 * Sells currency packs through a checkout page in the browser. The public BeginPurchase hands the
 * purchase to StoreController. The explicit interface method builds the checkout URL with the
 * user's token, the pack id and the zone, then opens it. The result reported right after is
 * canceled with no data, so no purchase is completed inside the app.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// BoaCompra currency packs: the checkout is BoaCompra's web page, reached through the game host, which credits the pack
    /// when BoaCompra confirms the payment. The purchase flow in the game ends when the page opens.
    /// </summary>
    public class BoaCompraPayments : PersistentSingleton<BoaCompraPayments, HideInHierarchy>, IPaymentSystem<BoaCompraPayments, BoaCompraPayments.CurrencyPack>
    {
        public class CurrencyPack : IProduct<BoaCompraPayments, CurrencyPack>
        {
            public readonly int Id;
            public readonly float Price;
            public readonly string Currency;

            public CurrencyPack(ISFSObject pack)
            {
                // Missing fields default to 0 for id and price and to an empty string for
                // currency.
                Id = pack.GetInt("id", 0);
                Price = pack.GetFloat("price", 0f);
                Currency = pack.GetString("currency", string.Empty);
            }

            public string FormatPrice
            {
                // For example, currency "BRL" with price 9.9 gives "BRL 9.90". The decimal
                // separator follows the current culture.
                get { return string.Format("{0} {1:0.00}", Currency, Price); }
            }
        }

        public void BeginPurchase(CurrencyPack product, PaymentZone zone, StoreController.StorePurchaseCallback callback)
        {
            // StoreController receives this payment system along with the product. The checkout
            // itself is the explicit member below, which can only be reached through the
            // interface.
            PersistentSingleton<StoreController, ReuseGameObject>.Instance.BeginPurchase(this, product, zone, callback);
        }

        void IPaymentSystem<BoaCompraPayments, CurrencyPack>.BeginPurchase(CurrencyPack product, PaymentZone zone, StoreController.StorePurchaseCallback callback)
        {
            // The zone is sent as its lower-cased name.
            string url = string.Format("{0}/api/boacompra/checkout/{1}/", ProjectSettings.GetGameHost(), ProjectSettings.GetGameName()).BuildURL(new Dictionary<string, string> {
                { "talsavikToken", PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.TalsavikToken },
                { "pack", product.Id.ToString() },
                { "zone", zone.ToString().ToLower() }
            });
            PSLog.L(CommonLogCategories.Store)(PSLog.Format("BoaCompra checkout: {0}", url));
            Application.OpenURL(url);
            // Canceled is reported as soon as the page opens, whatever happens on that page.
            callback(StoreController.RESULT_CANCELED, null);
        }
    }
}
