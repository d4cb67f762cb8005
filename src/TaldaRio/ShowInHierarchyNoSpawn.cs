namespace TaldaRio
{
    /// <summary>
    /// Singleton spawn option: never spawned, the instance must come with a scene or prefab.
    /// </summary>
    public class ShowInHierarchyNoSpawn
    {
    }
}
