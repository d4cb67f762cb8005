/*
 * Checks two client models built from Hashtables shaped like server data: a campaign that moves
 * through linked decisions on accept or reject, and a friend list sorted with the preferred friend
 * order and then trimmed by friend id.
 */
using System.Collections;
using System.Linq;
using TaldaRio.Model.Campaign;
using TaldaRio.Model.Friend;
using TalsaVik.Actors.Campaign;
using Xunit;

namespace Game.Tests
{
    public class StoreAndSocialTests
    {
        /// <summary>
        /// Leaves the accept or reject key out when its value is zero or less, so Decision(2,
        /// "NATIVE", 0, 0) holds only an id and an action and leads nowhere.
        /// </summary>
        static Hashtable Decision(int id, string type, int accept, int reject)
        {
            var decision = new Hashtable { { "id", id }, { "action", new Hashtable { { "type", type } } } };
            if (accept > 0) decision["accept"] = accept;
            if (reject > 0) decision["reject"] = reject;
            return decision;
        }

        [Fact]
        public void CampaignFollowsTheDecisionGraphUntilItEnds()
        {
            var data = new CampaignData(new Hashtable { { "id", 7 }, { "decisions", new ArrayList {
                Decision(1, "HTML", 2, 3), Decision(2, "NATIVE", 0, 0), Decision(3, "HTML", 2, 0) } } });
            var campaign = new Campaign(data, new Hashtable { { "buy_started_from", "coins" } });

            Assert.Equal(1, campaign.CurrentDecision.Id);
            Assert.True(campaign.HasHtmlActionDecisions);
            // Only decisions of type HTML are listed, in the order given: 1 and 3, not the NATIVE
            // decision 2.
            Assert.Equal(new[] { 1, 3 }, campaign.HtmlActionDecisions.Select(d => d.Id));

            // Rejecting decision 1 moves to 3, accepting 3 moves to 2, and rejecting 2, which has
            // no reject key, returns null.
            Assert.Equal(3, campaign.DecisionWasMade(ActionDecisionType.REJECT, null).Id);
            var accepted = campaign.DecisionWasMade(ActionDecisionType.ACCEPT, null);
            Assert.Equal(2, accepted.Id);
            Assert.Equal(ActionType.NATIVE, accepted.Type);
            Assert.Null(campaign.DecisionWasMade(ActionDecisionType.REJECT, null));
        }

        static FriendExtract Friend(long id, bool favourite, long lastLogin)
        {
            return new FriendExtract(new Hashtable {
                { "relationship", new Hashtable { { "favourite", favourite }, { "friend", new Hashtable { { "id", id }, { "nickname", "n" + id } } } } },
                { "lastLogin", lastLogin } });
        }

        [Fact]
        public void FriendListPutsFavouritesFirstThenLatestLogins()
        {
            var list = new FriendListProvider();
            list.AddRange(new[] { Friend(1, false, 300), Friend(2, true, 100), Friend(3, false, 500) });
            list.Sort(FriendExtract.PreferedSort());

            // Friend 2 comes first as the only favourite despite the oldest login (100), then 3
            // (500) before 1 (300).
            Assert.Equal(new long[] { 2, 3, 1 }, list.GetListData().Select(f => f.Relationship.Friend.Id));

            // Removing friend 3 leaves the other two in their sorted order.
            list.RemoveWithId(3);
            Assert.Equal(new long[] { 2, 1 }, list.GetListData().Select(f => f.Relationship.Friend.Id));
        }
    }
}
