/*
 * Reads the current deep-link arguments into a new DeepLink, where only the affiliate falls back
 * to preinstall tracking and SentToSFS starts false.
 */
using TaldaRio.FacebookSDK;
using TaldaRio.Extensions;
using TaldaRio;
namespace TaldaRio.Connection {
    public class DeepLink {
        public bool SentToSFS { get; set; }
        public string Promo { get; private set; }
        public string Affiliate { get; private set; }
        public string Match { get; private set; }
        public string Brand { get; private set; }

        public DeepLink() {
        }

        public static DeepLink GetCurrent() {
            DeepLink result = new DeepLink();

            // If the "psAffiliate" lookup yields null, PreinstallTracking.Affiliate is used
            // instead; Promo, Match and Brand have no such fallback.
            result.Affiliate = FacebookController.DeepLinkArgs.NullChain(d => d.GetOrDefault("psAffiliate", null)) ?? PreinstallTracking.Affiliate;
            result.Promo = FacebookController.DeepLinkArgs.NullChain(d => d.GetOrDefault("psPromo", null));
            result.Match = FacebookController.DeepLinkArgs.NullChain(d => d.GetOrDefault("psMatch", null));
            result.Brand = FacebookController.DeepLinkArgs.NullChain(d => d.GetOrDefault("brand", null));
            result.SentToSFS = false;

            return result;
        }

        /// <summary>
        /// The Promo setter is private, so this is the only way for outside code to replace it.
        /// </summary>
        public void SetPromo(string promo) {
            Promo = promo;
        }
    }
}
