// Stand-in for the Facebook SDK for Unity 7.x (Facebook.Unity.Settings.FacebookSettings): the SDK's project settings, at their defaults.
namespace Facebook.Unity.Settings
{
    public static class FacebookSettings
    {
        public static bool Cookie => true;
        public static bool Logging => true;
        public static bool Status => true;
        public static bool Xfbml => false;
        public static bool FrictionlessRequests => true;
    }
}
