namespace TaldaRio
{
    /// <summary>
    /// Singleton feature option: no update callbacks.
    /// </summary>
    public class SingletonNoFeatures
    {
    }
}
