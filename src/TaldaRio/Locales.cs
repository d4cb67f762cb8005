using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using XUPorterJSON;

namespace TaldaRio
{
    /// <summary>
    /// The localised texts of the game, read from Resources/Locales/[locale code], one JSON object of key to text.
    /// </summary>
    public class Locales : Singleton<Locales, SingletonNoFeatures>
    {
        private const string LOCALES_FOLDER = "Locales/";
        private const string LANGUAGE_KEY = "Languages.{0}";

        private Hashtable texts = new Hashtable();

        /// <summary>
        /// Two-letter code of the language in use, e.g. "en".
        /// </summary>
        public string LocaleCode { get; private set; }

        /// <summary>
        /// Language and region, e.g. "en_US".
        /// </summary>
        public string LocaleCultureCode
        {
            get { return CultureInfo.CreateSpecificCulture(LocaleCode).Name.Replace('-', '_'); }
        }

        protected override void Initialize()
        {
            base.Initialize();
            InitLocales();
        }

        /// <summary>
        /// Loads the texts of the device language, or of the fallback language if the game has none for it.
        /// </summary>
        public void InitLocales()
        {
            LocaleCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            var file = Resources.Load<TextAsset>(LOCALES_FOLDER + LocaleCode);
            if (file == null)
            {
                LocaleCode = LocaleCodes.GetFallbackLocaleCode();
                file = Resources.Load<TextAsset>(LOCALES_FOLDER + LocaleCode);
            }

            texts = file == null ? new Hashtable() : file.text.hashtableFromJson();
            PSLog.L(CommonLogCategories.Core)(PSLog.Format("Locales {0}: {1} texts", LocaleCode, texts.Count));
        }

        public bool TryGet(string key, out string value)
        {
            value = texts[key] as string;
            return value != null;
        }

        /// <summary>
        /// The text of key formatted with args, or the key itself if there is no text for it.
        /// </summary>
        public string Get(string key, params object[] args)
        {
            string text = GetRaw(key);
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }

        public string GetRaw(string key)
        {
            return GetDefault(key, key);
        }

        public string GetDefault(string key, string defaultValue)
        {
            string text;
            return TryGet(key, out text) ? text : defaultValue;
        }

        /// <summary>
        /// The texts whose keys match the wildcard.
        /// </summary>
        public List<string> GetMatching(Wildcard wildcard)
        {
            var result = new List<string>();
            foreach (DictionaryEntry entry in texts)
            {
                if (wildcard.IsMatch((string)entry.Key))
                    result.Add((string)entry.Value);
            }
            return result;
        }

        /// <summary>
        /// The name of a language, in the language in use.
        /// </summary>
        public static string LocalizedLang(string localeCode)
        {
            return Instance.GetDefault(string.Format(LANGUAGE_KEY, localeCode), localeCode);
        }

        /// <summary>
        /// The value for the language in use in a table of values by locale code, else defaultValue.
        /// </summary>
        public static T GetCultureValue<T>(Hashtable perCultureValues, T defaultValue)
        {
            object value = perCultureValues[Instance.LocaleCode] ?? perCultureValues[LocaleCodes.GetFallbackLocaleCode()];
            return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
