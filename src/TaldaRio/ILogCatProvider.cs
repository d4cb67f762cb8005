using System;

namespace TaldaRio
{
    /// <summary>
    /// Advertises a module's log category enum to the log settings.
    /// </summary>
    public interface ILogCatProvider
    {
        Type GetCategories();
        bool IsDefaultEnabled(Enum category);
    }
}
