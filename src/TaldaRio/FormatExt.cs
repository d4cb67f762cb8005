/*
 * Formats numbers with digit grouping in the language in use, names currencies through localized
 * texts, and turns byte counts and minute counts into readable sizes and time spans.
 */
using System;
using System.Globalization;

namespace TaldaRio
{
    /// <summary>
    /// Numbers, amounts and sizes as shown to the user.
    /// </summary>
    public static class FormatExt
    {
        private const string CURRENCY_KEY = "Currency.{0}";
        private const string CURRENCY_PLURAL_KEY = "Currency.{0}.Plural";

        private static CultureInfo Culture
        {
            // A specific culture is built from the current locale code on every read, so
            // formatting follows a language change; for example "en" gives en-US.
            get { return CultureInfo.CreateSpecificCulture(Locales.Instance.LocaleCode); }
        }

        public static string ToStringLocale(this long value)
        {
            return value.ToString("N0", Culture);
        }

        public static string ToStringLocale(this int value)
        {
            return value.ToString("N0", Culture);
        }

        public static string ToStringLocale(this float value, int decimals)
        {
            return value.ToString("N" + decimals, Culture);
        }

        /// <summary>
        /// The currency's name, singular or plural.
        /// </summary>
        public static string ToStringLocale(this CurrencyType currency, bool singular)
        {
            // The enum value's name fills the key, so a value named Coins with singular false
            // gives "Currency.Coins.Plural"; Get returns the key itself when no text exists.
            return Locales.Instance.Get(string.Format(singular ? CURRENCY_KEY : CURRENCY_PLURAL_KEY, currency));
        }

        public static string ToHumanReadableSize(this int bytes)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            double size = bytes;
            int unit = 0;
            // Divides by 1024 until the size drops below 1024 or reaches GB: 1536 gives "1.5 KB";
            // negative counts stay in B.
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return string.Format(CultureInfo.InvariantCulture, "{0:0.#} {1}", size, units[unit]);
        }

        public static TimeSpan Minutes(this int minutes)
        {
            return TimeSpan.FromMinutes(minutes);
        }
    }
}
