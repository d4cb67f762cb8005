// Stand-in for the Flurry Analytics SDK for Unity: records the session it is started with; sends nothing.
namespace FlurrySDK
{
    public static class FlurryAnalytics
    {
        public static string ApiKey { get; private set; }

        public static void StartSession(string apiKey)
        {
            ApiKey = apiKey;
        }
    }
}
