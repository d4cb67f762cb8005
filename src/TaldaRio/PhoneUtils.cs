using System;
using System.Globalization;

namespace TaldaRio
{
    public static class PhoneUtils
    {
        /// <summary>
        /// The country of the user's phone (ISO 3166 two letters), for phone number logins; the error is null on success.
        /// </summary>
        public static void GetUsersCountryCode(Action<string, string> onResult)
        {
            try
            {
                onResult(null, new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName);
            }
            catch (ArgumentException e)
            {
                onResult(e.Message, null);
            }
        }
    }
}
