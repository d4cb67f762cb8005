using System;

namespace TaldaRio {
    /// <summary>
    /// Which asset bundle (the name in its AssetBundleManager.BundleConfig) an asset was built into.
    /// </summary>
    [Serializable]
    public class BundleDescriptor {
        public string Name;
    }
}
