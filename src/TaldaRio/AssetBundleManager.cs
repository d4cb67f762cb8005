/*
 * Keeps downloaded asset bundles in a map keyed by bundle name. DownloadAssetBundles is a
 * coroutine that requests every listed bundle not yet in the map. It counts the replies still
 * outstanding and calls onDone once all of them have arrived, with false if any download failed.
 * GetLoadedBundle reads from the map, and UnLoadAssetBundle removes a bundle from the map and
 * unloads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio {
    /// <summary>
    /// Downloads and keeps the asset bundles the global property bundle_properties_v2 describes; a scene's bundles are
    /// unloaded after the travel outro unless the next scene asked for them again.
    /// </summary>
    public class AssetBundleManager : PersistentSingleton<AssetBundleManager, ShowInHierarchy> {
        /// <summary>
        /// There is one entry per name, so a later request for a name already loaded is skipped
        /// even if its version differs.
        /// </summary>
        private readonly Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle> ();

        public List<BundleConfig> PendingUnloadBundles = new List<BundleConfig> ();

        public IEnumerator DownloadAssetBundles (List<BundleConfig> bundles, Action<bool> onDone) {
            // The success flag is shared by all callbacks: one failure makes the whole result
            // false, while the bundles that did load are still stored.
            bool success = true;
            int pending = 0;
            foreach (var config in bundles) {
                if (loadedBundles.ContainsKey (config.Name)) {
                    continue;
                }
                // The bundle is copied into a local so that each callback captures its own config,
                // because older C# compilers share one foreach variable across iterations.
                BundleConfig bundle = config;
                pending++;
                HTTPClient.Instance.DownloadAssetBundle (bundle.Url, bundle.Version, null, response => {
                    if (response.HasBundle) {
                        loadedBundles[bundle.Name] = response.Bundle;
                    } else {
                        PSLog.E (CommonLogCategories.AssetBundles).Invoke (PSLog.Format ("Bundle {0} v{1} not loaded: {2}", bundle.Name, bundle.Version, response.Error));
                        success = false;
                    }
                    pending--;
                });
            }
            // onDone runs only after every download callback has run. If every bundle was already
            // loaded, pending is 0 and onDone(true) runs at once.
            while (pending > 0) {
                yield return null;
            }
            onDone (success);
        }

        public AssetBundle GetLoadedBundle (string name) {
            AssetBundle bundle;
            // A null name returns null instead of reaching Dictionary.TryGetValue, which throws on
            // a null key.
            return name != null && loadedBundles.TryGetValue (name, out bundle) ? bundle : null;
        }

        public void UnLoadAssetBundle (BundleConfig config, bool unloadAllLoadedObjects) {
            AssetBundle bundle;
            // Names that are not loaded are ignored. When unloadAllLoadedObjects is true,
            // AssetBundle.Unload also destroys the objects that were loaded from the bundle.
            if (loadedBundles.TryGetValue (config.Name, out bundle)) {
                loadedBundles.Remove (config.Name);
                bundle.Unload (unloadAllLoadedObjects);
            }
        }

        /// <summary>
        /// bundle_config.&lt;master&gt;: {"&lt;collection&gt;":[bundle, ...], ...}, e.g. the collection "CommonAudio".
        /// </summary>
        public class MasterBundleConfig : SFSObjectWrapper<MasterBundleConfig> {
            public MasterBundleConfig (object obj) : base (obj) {
            }

            public List<BundleConfig> GetBundlesFromCollection (string collection) {
                // Returns null when the collection key is missing, rather than an empty list.
                return ContainsKey (collection) ? BundleConfig.CreateFromArray (GetCollection (collection, null)) : null;
            }
        }

        /// <summary>
        /// One bundle: {"name","url","version"}.
        /// </summary>
        public class BundleConfig : SFSObjectWrapper<BundleConfig> {
            public BundleConfig (object obj) : base (obj) {
            }

            public string Name {
                // Missing fields read as an empty string for name and url, and as 0 for version.
                get { return GetString ("name", string.Empty); }
            }

            public string Url {
                get { return GetString ("url", string.Empty); }
            }

            public int Version {
                get { return GetInt ("version", 0); }
            }
        }
    }
}
