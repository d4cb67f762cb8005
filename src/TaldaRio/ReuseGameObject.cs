namespace TaldaRio
{
    /// <summary>
    /// Singleton spawn option: spawned as a component of the GameObject shared by these singletons.
    /// </summary>
    public class ReuseGameObject
    {
    }
}
