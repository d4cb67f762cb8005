/*
 * Shows an ad only when four checks pass: the scene is the lobby, the player's ad flag is on, the
 * TrialPay provider is ready and no other ad is showing. Events then track that one ad while it
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Events;

namespace TaldaRio {
    /// <summary>
    /// The ad and offer-wall providers (TrialPay). Ads are shown only to players the backend gives ads to
    /// (Credentials.ShowPubli), in the lobby, one at a time; AdControllerEvent tells while one is on its way.
    /// </summary>
    public class AdController : PersistentSingleton<AdController, ShowInHierarchy> {
        public class AdControllerEvent : IEvent {
            public bool IsTryingToShowAd { get; private set; }

            public AdControllerEvent (bool isTryingToShowAd) {
                IsTryingToShowAd = isTryingToShowAd;
            }
        }

        /// <summary>
        /// Providers are stored as plain objects so that Find can pick one by type; Find gives null
        /// when none matches.
        /// </summary>
        private readonly List<object> providers = new List<object> { new TrialPayProvider () };
        private bool showingAd;

        public bool SceneAllowsAds {
            get {
                Scene scene = GameController.GetCurrentScene ();
                return scene != null && scene.IsLobby && GameClient.Instance.ShowPubli;
            }
        }

        public bool ShowingAd () {
            return showingAd;
        }

        public TProvider Find<TProvider> () where TProvider : class {
            return providers.OfType<TProvider> ().FirstOrDefault ();
        }

        public void ConditionallyPlayAd (string placement, bool rewarded, Action<bool> done) {
            TrialPayProvider provider = Find<TrialPayProvider> ();
            // If any check fails, done(false) is called at once and no event fires.
            if (!SceneAllowsAds || showingAd || provider == null || !provider.InitCheck) {
                done (false);
                return;
            }

            // The flag is set before ShowAd, so a second request made while this ad runs is
            // refused.
            showingAd = true;
            GlobalEventManager.TriggerEvent (new AdControllerEvent (true));
            provider.ShowAd (placement, rewarded, null, ok => {
                // The flag is cleared first, then listeners hear that the ad has ended, then its
                // result, and the caller's callback comes last.
                showingAd = false;
                GlobalEventManager.TriggerEvent (new AdControllerEvent (false));
                GlobalEventManager.TriggerEvent (new AdFinishedEvent (ok));
                done (ok);
            });
        }
    }
}
