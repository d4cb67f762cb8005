// Stand-in for the Firebase Unity SDK (Firebase.Analytics): records whether collection is on; sends nothing.
namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static bool CollectionEnabled { get; private set; }

        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
            CollectionEnabled = enabled;
        }
    }
}
