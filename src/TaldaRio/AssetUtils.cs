/*
 * Makes sure a Unity asset or prefab path sits under the Assets folder and ends in the matching
 * extension, adding either part only when it is missing.
 */
using System;
using JetBrains.Annotations;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
    [PublicAPI]
    public static class AssetUtils
    {
        /// <summary>
        /// Both checks ignore case, so "assets/x.ASSET" comes back unchanged, while "Items/Sword"
        /// gets the Assets prefix through Utils.CombinePaths and ".asset" appended.
        /// </summary>
        public static string SanetizeAssetPath( string path)
        {
            if (!path.StartsWith("Assets/", StringComparison.OrdinalIgnoreCase))
            {
                path = Utils.CombinePaths("Assets", path);
            }

            if (!path.EndsWith(".asset", StringComparison.OrdinalIgnoreCase))
            {
                path += ".asset";
            }

            return path;
        }

        public static string SanetizePrefabPath( string path)
        {
            if (!path.StartsWith("Assets/", StringComparison.OrdinalIgnoreCase))
            {
                path = Utils.CombinePaths("Assets", path);
            }

            if (!path.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase))
            {
                path += ".prefab";
            }

            return path;
        }
    }
}
