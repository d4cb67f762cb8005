namespace TaldaRio
{
    /// <summary>
    /// Singleton spawn option: spawned on its own GameObject, kept out of the hierarchy view.
    /// </summary>
    public class HideInHierarchy
    {
    }
}
