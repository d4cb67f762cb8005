/*
 * Tells the logging system which enum holds the framework's categories and which of them are
 * enabled by default.
 */
using System;

namespace TaldaRio
{
    /// <summary>
    /// Advertises the framework's log categories; the application's lifecycle is logged by default.
    /// </summary>
    public class CommonLogCatProvider : LogCatProvider
    {
        public override Type GetCategories()
        {
            return typeof(CommonLogCategories);
        }

        public override bool IsDefaultEnabled(Enum category)
        {
            // Core, Connection, GameController and Traveler are on by default, and every other
            // category is left to the base provider.
            switch ((CommonLogCategories)category)
            {
                case CommonLogCategories.Core:
                case CommonLogCategories.Connection:
                case CommonLogCategories.GameController:
                case CommonLogCategories.Traveler:
                    return true;
                default:
                    return base.IsDefaultEnabled(category);
            }
        }
    }
}
