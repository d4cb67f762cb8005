using System.Collections.Generic;

namespace TaldaRio.FacebookSDK
{
    /// <summary>
    /// A Facebook friend the player can invite, from the invitable friends Graph list.
    /// </summary>
    public class FacebookFriend
    {
        public string id;
        public bool selected;

        public FacebookFriend(Dictionary<string, object> graphJson)
        {
            id = graphJson["id"] as string;
        }

        public void Select(bool select)
        {
            selected = select;
        }
    }
}
