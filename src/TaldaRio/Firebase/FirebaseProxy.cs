using Firebase.Analytics;

namespace TaldaRio.Firebase {
    // Facade over the Firebase SDK: switches analytics collection on when the provider first asks for it.
    public class FirebaseProxy : Singleton<FirebaseProxy> {
        protected override void Initialize() {
            FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
        }
    }
}
