// Stand-in for the Facebook SDK for Unity 7.x (Facebook.Unity): the access token of the signed-in user, kept on the device.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = permissions;
        }

        // The SDK keeps the signed-in user's token on the device (on Android in the shared preferences, which PlayerPrefs are),
        // so the user stays signed in when the game starts again: "<token>|<user id>|<expiry ticks, UTC>|<permission,...>".
        private const string SavedKey = "facebook.accessToken";

        public static AccessToken CurrentAccessToken
        {
            get
            {
                var saved = UnityEngine.PlayerPrefs.GetString(SavedKey, "").Split('|');
                return saved.Length < 4 ? null
                    : new AccessToken(saved[0], saved[1], new DateTime(long.Parse(saved[2]), DateTimeKind.Utc), saved[3].Split(',', StringSplitOptions.RemoveEmptyEntries));
            }
            internal set
            {
                if (value == null)
                    UnityEngine.PlayerPrefs.DeleteKey(SavedKey);
                else
                    UnityEngine.PlayerPrefs.SetString(SavedKey, string.Join("|", value.TokenString, value.UserId, value.ExpirationTime.ToUniversalTime().Ticks, string.Join(",", value.Permissions)));
            }
        }

        public string TokenString { get; }
        public string UserId { get; }
        public DateTime ExpirationTime { get; }
        public IEnumerable<string> Permissions { get; }
    }
}
