// Stand-in for the Facebook Account Kit SDK for Unity (e-mail and phone sign-in, authorization-code flow): signs in the
// given e-mail or phone at once and hands back the code "accountkit-code:<e-mail>" or "accountkit-code:<country code>-<number>".
using System;

namespace Facebook.AccountKit
{
    public class AccountKitLoginResult
    {
        public bool Cancelled { get; internal set; }
        public string AuthorizationCode { get; internal set; }
    }

    public static class AccountKitLogin
    {
        public static void LoginWithEmail(string email, Action<AccountKitLoginResult> callback)
        {
            callback(Login(email));
        }

        public static void LoginWithPhone(string countryCode, string phoneNumber, Action<AccountKitLoginResult> callback)
        {
            callback(Login(string.IsNullOrEmpty(phoneNumber) ? null : countryCode + "-" + phoneNumber));
        }

        // Nothing typed: the user leaves the sign-in screen.
        private static AccountKitLoginResult Login(string account)
        {
            return string.IsNullOrEmpty(account)
                ? new AccountKitLoginResult { Cancelled = true }
                : new AccountKitLoginResult { AuthorizationCode = "accountkit-code:" + account };
        }
    }
}
