/*
 * Turns the backend's JSON answer for a platform token into either credentials or an Error,
 * returned through ParseResult. ErrorCode holds the backend's codes plus client-side ones from 100
 * up. Those cover HTTP, platform, parse and cancel failures. Error gives each code a locale key
 * and a debug line.
 */
using System;
using System.Collections;
using TaldaRio.Extensions;
using TaldaRio.Parsing;
using XUPorterJSON;

namespace TaldaRio {
    /// <summary>
    /// What the Talsavik backend gives for a platform token: the SmartFox login (user and password) and the account flags.
    /// Answer: {"talsavikToken","username","password","authType","idUser","idVideoGame","environment","showPubli","showRewards","showOfferwalls"}
    /// or {"errorCode":int,"errorMessage":string}.
    /// </summary>
    public class TalsavikCredentials {
        public string TalsavikToken { get; private set; }
        public string AuthType { get; private set; }
        public string Username { get; private set; }
        public string Password { get; private set; }
        public long IdUser { get; private set; }
        public int IdVideoGame { get; private set; }
        public string Environment { get; private set; }
        public bool ShowPubli { get; private set; }
        public bool ShowRewards { get; private set; }
        public bool ShowOfferwalls { get; private set; }

        public static ParseResult<Error, TalsavikCredentials> Parse (string json) {
            Hashtable hash;
            try {
                // If the parser throws, the result is a ParseError that carries the exception
                // message.
                hash = MiniJsonExtensions.hashtableFromJson (json);
            } catch (Exception e) {
                return ParseResult<Error, TalsavikCredentials>.Error (new Error (ErrorCode.ParseError, e.Message));
            }

            if (hash == null) {
                // A null table is a ParseError that carries the raw text as its message.
                return ParseResult<Error, TalsavikCredentials>.Error (new Error (ErrorCode.ParseError, json));
            }
            // An errorCode field wins over any other fields in the answer.
            if (hash.ContainsKey ("errorCode")) {
                ErrorCode code = (ErrorCode)hash.Get<int> ("errorCode", (int)ErrorCode.Unknown);
                // A code outside the enum, for example 42, becomes Unknown (3), and the backend's
                // message is kept.
                if (!Enum.IsDefined (typeof (ErrorCode), code)) {
                    code = ErrorCode.Unknown;
                }
                return ParseResult<Error, TalsavikCredentials>.Error (new Error (code, hash.Get<string> ("errorMessage", string.Empty)));
            }
            // Token and username are required. The other fields fall back to defaults, so a
            // missing password becomes an empty string.
            if (string.IsNullOrEmpty (hash.Get<string> ("talsavikToken", null)) || string.IsNullOrEmpty (hash.Get<string> ("username", null))) {
                return ParseResult<Error, TalsavikCredentials>.Error (new Error (ErrorCode.ParseError, json));
            }

            // Missing flags default to ShowPubli false, and ShowRewards and ShowOfferwalls true. A
            // missing authType becomes "0".
            return ParseResult<Error, TalsavikCredentials>.Value (new TalsavikCredentials {
                TalsavikToken = hash.Get<string> ("talsavikToken", null),
                Username = hash.Get<string> ("username", null),
                Password = hash.Get<string> ("password", string.Empty),
                AuthType = hash.Get<string> ("authType", "0"),
                IdUser = hash.Get<long> ("idUser", 0L),
                IdVideoGame = hash.Get<int> ("idVideoGame", 0),
                Environment = hash.Get<string> ("environment", string.Empty),
                ShowPubli = hash.Get<bool> ("showPubli", false),
                ShowRewards = hash.Get<bool> ("showRewards", true),
                ShowOfferwalls = hash.Get<bool> ("showOfferwalls", true)
            });
        }

        /// <summary>
        /// Codes up to AlreadyLogged are the backend's; the locale key of each is "PSLoginError.error{code}".
        /// </summary>
        public enum ErrorCode {
            InvalidToken = 1,
            ExpiredToken = 2,
            Unknown = 3,
            Maintenance = 4,
            UserCreationError = 5,
            ExternalApiError = 6,
            InvalidUserPassword = 7,
            InvalidSession = 8,
            RepeatedEmail = 9,
            InvalidRegistrationData = 10,
            AlreadyLogged = 11,

            /// <summary>
            /// Client-side codes start at 100, clear of the backend's 1 to 11.
            /// </summary>
            HTTPError = 100,
            PlatformError = 101,
            ParseError = 102,
            Cancelled = 103
        }

        public class Error {
            public ErrorCode ErrorCode { get; private set; }
            public string ErrorMessage { get; private set; }

            public Error (ErrorCode errorCode, string errorMessage) {
                ErrorCode = errorCode;
                // A null message is stored as empty, so DebugText and the UI always get a string.
                ErrorMessage = errorMessage ?? string.Empty;
            }

            public static Error Cancelled (string message) {
                return new Error (ErrorCode.Cancelled, message);
            }

            public static Error PlatformError (string message) {
                return new Error (ErrorCode.PlatformError, message);
            }

            public static Error HTTPError (string message) {
                return new Error (ErrorCode.HTTPError, message);
            }

            public string GetLocaleKey () {
                // For example, ExpiredToken gives "PSLoginError.error2", and the client codes give
                // error100 to error103.
                return "PSLoginError.error" + (int)ErrorCode;
            }

            public string DebugText () {
                // For example, a Maintenance error with message "down" gives "Maintenance (4):
                // down".
                return string.Format ("{0} ({1}): {2}", ErrorCode, (int)ErrorCode, ErrorMessage);
            }
        }
    }
}
