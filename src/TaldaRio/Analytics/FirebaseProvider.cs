/*
 * Init stores the analytics handler it is given and the shared FirebaseProxy instance, then
 * returns the provider itself. Both fields stay null until Init runs.
 */
using TaldaRio.Firebase;

namespace TaldaRio.Analytics {
    public class FirebaseProvider : AnalyticProvider<FirebaseProvider> {
        private TalsavikAnalytics handler;
        private FirebaseProxy proxy;
        public FirebaseProvider() {
            
        }
        
        public override IAnalyticProvider Init(TalsavikAnalytics handler) {
            this.handler = handler;
            proxy = Singleton<FirebaseProxy>.Instance;
            return this;
        }
    }
}
