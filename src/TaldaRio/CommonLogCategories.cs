/*
 * Names the framework's log categories. CommonLogCatProvider reports this type, and the values are
 * numbered implicitly from 0 in declaration order, so inserting a name changes the number of every
 * name after it.
 */
namespace TaldaRio
{
    /// <summary>
    /// Log categories of the framework, see PSLog.
    /// </summary>
    public enum CommonLogCategories
    {
        AccountKitAuth,
        Admin,
        AnimationManager,
        AssetBundles,
        Auth,
        AuthSecret,
        Campaigns,
        Connection,
        Core,
        CoreTrackMutex,
        Facebook,
        FacebookAuth,
        FacebookDeepLink,
        Friends,
        GameController,
        Gifts,
        GlobalProperties,
        HTTP,
        HTTPVerbose,
        Inventory,
        NodeActions,
        Scene,
        Shouter,
        SmartFox,
        SmartFoxEventLog,
        Store,
        StoreReceipt,
        StoreSKUs,
        Tracking,
        Traveler,
        UI,
        UITrackInput,
        UserSettings,
        WebView,
        WebViewVerbose
    }
}
