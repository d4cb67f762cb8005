namespace TaldaRio
{
    /// <summary>
    /// A singleton with the default features (none).
    /// </summary>
    public abstract class SingletonDefault<T> : Singleton<T, SingletonNoFeatures> where T : SingletonDefault<T>
    {
    }
}
