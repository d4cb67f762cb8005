/*
 * Unity component that keeps a shout bank and a set of named flags as serialized JSON strings and
 * rebuilds them into runtime dictionaries. Both dictionaries are not serialized and start empty,
 * so DeserializeBank must run before GetBank or Flags are read; SerializeBank writes edits back
 * into the JSON fields. The owning bank is told through OnBundleDestroyed when the component is
 * destroyed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK.MiniJSON;

namespace TaldaRio
{
    public abstract class ShouterBankBundle : MonoBehaviour
    {
        [SerializeField]
        public BundleDescriptor Bundle;

        [SerializeField]
        string shouterBankJson;

        [SerializeField]
        string flagsJson;

        [NonSerialized]
        public IShouterBankFromBundle Owner;

        [NonSerialized]
        public Dictionary<string, string> ShouterBank = new Dictionary<string, string>();


        [NonSerialized]
        public Dictionary<string, bool> Flags = new Dictionary<string, bool>();

        protected ShouterBankBundle()
        {
        }

        /// <summary>
        /// Subclass-specific keys, appended after the CommonShouterKeys names in GetKeys.
        /// </summary>
        protected abstract string[] GetBankKeys();

        public string[] GetKeys()
        {
            List<string> keys = new List<string>();
            keys.AddRange(typeof(CommonShouterKeys).EnumNames(true, true));
            keys.AddRange(this.GetBankKeys());

            return keys.ToArray().ToLower();
        }

        public string[] GetBank(String key)
        {
            // Each value holds ';'-separated entries: "a;;b" yields ["a", "b"], and an unknown key
            // yields an empty array.
            return ShouterBank.ContainsKey(key) ? ShouterBank[key].Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries)
                                                : new String[0];
        }

        void OnDestroy()
        {
            if (Owner != null)
            {
                Owner.OnBundleDestroyed();
            }
        }

        public void DeserializeBank()
        {
            ShouterBank.Clear();

            //prepare shouter bank
            var index = Json.Deserialize(shouterBankJson) as Dictionary<string, object>;
            if (index != null)
            {
                foreach (var d in index)
                {
                    // JSON values that are not strings are stored as null by the as cast.
                    ShouterBank[d.Key] = d.Value as string;
                }
            }

            Flags.Clear();
            //flags
            var flagsJ = Json.Deserialize(flagsJson) as Dictionary<string, object>;
            if (flagsJ != null)
            {
                foreach (var d in flagsJ)
                {
                    // Convert.ToBoolean accepts JSON booleans and "true"/"false" strings, and
                    // throws on any other string.
                    Flags[d.Key] = System.Convert.ToBoolean(d.Value);
                }
            }

        }

        public void SerializeBank()
        {
            shouterBankJson = Json.Serialize(this.ShouterBank);
            flagsJson = Json.Serialize(Flags);
        }
    }
}
