using System;
using System.Linq;
using UnityEngine;

namespace TaldaRio
{
    public static class ScreenUtils
    {
        private const float TABLET_MIN_DIAGONAL_INCHES = 6.5f;
        private const float SQUARE_MAX_ASPECT = 1.4f;

        /// <summary>
        /// The index is cast to ScreenAspectRatio, so this order must match that enum. 3:4 is
        /// portrait.
        /// </summary>
        private static readonly float[] Aspects = { 4f / 3f, 3f / 2f, 16f / 10f, 16f / 9f, 3f / 4f };

        /// <summary>
        /// The listed aspect ratio closest to the camera's.
        /// </summary>
        public static ScreenAspectRatio GetAspectRatio(float cameraAspect)
        {
            // For example, 18:9 (2.0) gives 16:9. On a tie OrderBy keeps list order, so the
            // earlier entry wins.
            var closest = Aspects.OrderBy(a => Math.Abs(a - cameraAspect)).First();
            return (ScreenAspectRatio)Array.IndexOf(Aspects, closest);
        }

        public static string CurrentScreenTk2dPlatform()
        {
            return tk2dSystem.CurrentPlatform;
        }

        /// <summary>
        /// A screen close to 4:3, which takes the 4:3 layouts.
        /// </summary>
        public static bool IsSquareDevice()
        {
            float longSide = Mathf.Max(Screen.width, Screen.height);
            float shortSide = Mathf.Min(Screen.width, Screen.height);
            // 1024x768 (1.33) and exactly 1.4 count as square; 3:2 (1.5) and 16:10 do not.
            return longSide / shortSide <= SQUARE_MAX_ASPECT;
        }

        public static bool IsTabletDevice()
        {
            float widthInches = Screen.width / Screen.dpi;
            float heightInches = Screen.height / Screen.dpi;
            // Screen.dpi is 0 when unknown, which makes this false. For example, 2048x1536 at 264
            // dpi is about 9.7 inches.
            return Screen.dpi > 0 && Mathf.Sqrt(widthInches * widthInches + heightInches * heightInches) >= TABLET_MIN_DIAGONAL_INCHES;
        }

        /// <summary>
        /// Screen margins in pixels (left, top, right, bottom) that leave visible the area of the box's renderer.
        /// </summary>
        public static Vector4 GetScreenMarginsFromBox(Transform box, Camera camera)
        {
            Bounds bounds = box.GetComponent<Renderer>().bounds;
            Vector3 min = camera.WorldToScreenPoint(bounds.min);
            Vector3 max = camera.WorldToScreenPoint(bounds.max);
            // Screen y grows upward, so the top margin is the height minus max.y.
            return new Vector4(min.x, Screen.height - max.y, Screen.width - max.x, min.y);
        }
    }
}
