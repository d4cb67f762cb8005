/*
 * Builds sound banks from the ShouterBankBundle components found in loaded asset bundles.
 * CreateBanksFromBundleList makes one bank of type T for each such component. InitBank later fills
 * the bank: it deserializes the component and loads each listed clip from that same bundle, at
 * volume 1. The bank and its component point at each other through Bundle and Owner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio {
    /// <summary>
    /// A bank described by a ShouterBankBundle (key -> ";"-separated clip names) whose clips are in the same asset bundle.
    /// </summary>
    public abstract class ShouterBankFromBundle<T> : ShouterBank, IShouterBankFromBundle where T : ShouterBankFromBundle<T> {
        public ShouterBankBundle Bundle { get; private set; }

        protected ShouterBankFromBundle (ShouterBankBundle bundle) {
            Bundle = bundle;
            bundle.Owner = this;
        }

        /// <summary>
        /// One bank for every ShouterBankBundle in the loaded bundles.
        /// </summary>
        public static IEnumerable<T> CreateBanksFromBundleList (List<AssetBundleManager.BundleConfig> configs) {
            // This is a lazy iterator, so banks are made only while the result is enumerated, and
            // enumerating it again makes new instances. A config whose bundle is not loaded is
            // skipped.
            foreach (var config in configs) {
                AssetBundle assetBundle = AssetBundleManager.Instance.GetLoadedBundle (config.Name);
                if (assetBundle == null) {
                    continue;
                }
                foreach (GameObject asset in assetBundle.LoadAllAssets<GameObject> ()) {
                    var bankBundle = asset.GetComponent<ShouterBankBundle> ();
                    if (bankBundle != null) {
                        // Activator looks for a public constructor of T that takes a
                        // ShouterBankBundle, so each subclass needs one.
                        yield return (T)Activator.CreateInstance (typeof (T), bankBundle);
                    }
                }
            }
        }

        protected override bool InitBank () {
            AssetBundle assetBundle = AssetBundleManager.Instance.GetLoadedBundle (Bundle.Bundle.Name);
            // If the bundle was unloaded after the bank was made, no clips are loaded and
            // initialization reports failure.
            if (assetBundle == null) {
                return false;
            }
            // The key-to-clip-names table is only read here, so GetKeys and GetBank have data only
            // after this call.
            Bundle.DeserializeBank ();
            foreach (string key in Bundle.GetKeys ()) {
                foreach (string clipName in Bundle.GetBank (key)) {
                    AddClip (key, assetBundle.LoadAsset<AudioClip> (clipName), 1f);
                }
            }
            return true;
        }

        public void OnBundleDestroyed () {
            if (Owner != null) {
                Owner.UnregisterBank (this);
            }
        }
    }
}
