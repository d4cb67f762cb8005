using System;
using TaldaRio.HTTP;

namespace TaldaRio {
    /// <summary>
    /// The game host's matches API: the player's games with friends, {"values":[...],"totalAmount":n}.
    /// </summary>
    public static class MatchApiRequests {
        public static void GetListOfMatches (Action<string> onSuccess, Action<string> onError, int start, int max) {
            FriendsApiRequests.Send (HttpMethod.GET, "matches", FriendsApiRequests.Page (start, max), onSuccess, onError);
        }
    }
}
