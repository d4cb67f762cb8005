namespace TaldaRio
{
    /// <summary>
    /// Singleton spawn option: spawned on its own GameObject, named after the singleton.
    /// </summary>
    public class ShowInHierarchy
    {
    }
}
