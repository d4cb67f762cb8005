// Stand-in for the Google Sign-In plugin for Unity (Google+ sign-in, server auth code): signs in one stand-in Google account,
// gplus-standin@example.com, and hands back the server auth code "gplus-code:gplus-standin@example.com".
using System;

namespace Google
{
    public class GoogleSignInUser
    {
        public string Email { get; internal set; }
        public string AuthCode { get; internal set; }
    }

    public class GoogleSignIn
    {
        private const string StandInEmail = "gplus-standin@example.com";

        public static GoogleSignIn DefaultInstance { get; } = new GoogleSignIn();

        public void SignIn(Action<GoogleSignInUser> onSignedIn)
        {
            onSignedIn(new GoogleSignInUser { Email = StandInEmail, AuthCode = "gplus-code:" + StandInEmail });
        }

        // The stand-in keeps no session to revoke.
        public void Disconnect()
        {
        }
    }
}
