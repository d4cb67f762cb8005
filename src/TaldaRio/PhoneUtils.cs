using System;
using UnityEngine;

namespace TaldaRio
{
    public static class PhoneUtils
    {
        /// <summary>
        /// The country of the user's phone (ISO 3166 two letters, from its SIM), for phone number logins; the error is null on success.
        /// </summary>
        public static void GetUsersCountryCode(Action<string, string> onResult)
        {
            try
            {
                var activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
                onResult(null, activity.Call<AndroidJavaObject>("getSystemService", "phone").Call<string>("getSimCountryIso").ToUpperInvariant());
            }
            catch (AndroidJavaException e)
            {
                onResult(e.Message, null);
            }
        }
    }
}
