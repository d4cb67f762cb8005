using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Builds preinstalled on devices by a partner carry the partner's affiliate id in Resources/preinstall.
    /// </summary>
    public static class PreinstallTracking
    {
        private const string PREINSTALL_RESOURCE = "preinstall";

        public static string Affiliate
        {
            get
            {
                var file = Resources.Load<TextAsset>(PREINSTALL_RESOURCE);
                return file == null ? null : file.text.Trim();
            }
        }
    }
}
