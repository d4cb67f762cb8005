namespace TaldaRio
{
    /// <summary>
    /// Singleton feature option: the singleton is registered as a GameController update handler.
    /// </summary>
    public class SingletonFeaturesUpdate
    {
    }
}
