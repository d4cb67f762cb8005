/*
 * Fetches from the game host the list of store products for this game and platform. It hands them
 * to a callback as SKU and product-type pairs, with a flag telling whether the request returned
 * data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine.Purchasing;

namespace TaldaRio
{
    /// <summary>
    /// Asks the backend which store products this game sells on this platform.
    /// </summary>
    public static class StoreSKUManager
    {
        public class StoreProductDefinition
        {
            public string sku;
            public ProductType type;
        }

        public static void RequestDevicePayments(Action<StoreProductDefinition[], bool> onReceived)
        {
            string url = string.Format("{0}/api/store/skus/{1}/{2}", ProjectSettings.GetGameHost(), ProjectSettings.GetGameName(), ProjectSettings.GetPlatformLabel());

            HTTPClient.GetInstance().Get(url, (response) =>
            {
                List<StoreProductDefinition> definitions = new List<StoreProductDefinition>();
                // A failed request still reaches the callback, with an empty array and false.
                if (!response.HasData)
                {
                    PSLog.E(CommonLogCategories.StoreSKUs)(PSLog.Format("Failed to get the store SKUs: {0}", response.Error));
                    onReceived(definitions.ToArray(), false);
                    return;
                }

                // If the "values" list is missing, there are no products. A missing sku becomes
                // empty, and a missing type is read as Consumable.
                foreach (Hashtable entry in response.Data.FromJSONString().GetList("values", new ArrayList()))
                {
                    definitions.Add(new StoreProductDefinition
                    {
                        sku = entry.GetString("sku", string.Empty),
                        type = entry.GetString("type", "Consumable").ToEnum<ProductType>()
                    });
                }
                // True only means the host answered, so an empty array with true is possible.
                onReceived(definitions.ToArray(), true);
            });
        }
    }
}
