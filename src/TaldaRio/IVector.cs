/*
 * Defines an integer four-component vector, filled from a Unity Vector4 by rounding each component
 * up.
 */
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Integer vectors.
    /// </summary>
    public static class IVector
    {
        public struct IVector4
        {
            public int x, y, z, w;
        }

        public static IVector4 CeilToInt(Vector4 vector)
        {
            // Example: (1.2, -1.2, 3, 0.5) gives (2, -1, 3, 1).
            return new IVector4 { x = Mathf.CeilToInt(vector.x), y = Mathf.CeilToInt(vector.y), z = Mathf.CeilToInt(vector.z), w = Mathf.CeilToInt(vector.w) };
        }
    }
}
