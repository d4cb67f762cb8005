/*
 * Keeps the local player's state and tells listeners when it changes. Server updates come in
 * through the UpdateUserVariables, UpdateBenefits, AddFriends and UpdateFriend overloads; each one
 * writes to UserVariables or Friends and then calls a private Raise method that fires its event if
 * anyone is subscribed. Friends is kept to one entry per TalsavikId: AddFriend removes any entry
 * with the same id before it appends the new one. Ranges, birthday, gender and validation are
 * stored as they are given.
 */
using System;
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;

namespace TaldaRio
{
    /// <summary>
    /// The local player: its user variables, profile data and lobby friends, with change notifications.
    /// Notifications can be held back (e.g. while pending purchases are verified).
    /// </summary>
    public class Player
    {
        public enum GenderType
        {
            Undefined,
            Male,
            Female
        }

        /// <summary>
        /// The bool is the animate flag. Server updates pass true; EnableNotifications passes its
        /// own animate argument.
        /// </summary>
        public event Action<bool> OnUserVariablesUpdated;
        public event Action OnFriendsUpdated;
        public event Action OnBenefitsUpdated;

        public UserVariables UserVariables { get; private set; }
        public List<Friend> Friends { get; private set; }
        public List<RangeInfo> LoyaltyRanges { get; private set; }
        public List<RangeInfo> StatusRanges { get; private set; }

        public DateTime Birthday { get; set; }
        public GenderType Gender { get; set; }
        public bool AccountValidated { get; set; }

        /// <summary>
        /// Starts true. Only DisableNotifications and EnableNotifications change it, and the Raise
        /// methods here do not read it.
        /// </summary>
        public bool NotifyVariablesUpdated { get; private set; }

        public Player()
        {
            UserVariables = new UserVariables();
            Friends = new List<Friend>();
            LoyaltyRanges = new List<RangeInfo>();
            StatusRanges = new List<RangeInfo>();
            NotifyVariablesUpdated = true;
        }

        #region User variables

        public void UpdateUserVariables(ServerCommand command)
        {
            UserVariables.UpdateUser(command);
            RaiseUserVariablesUpdated(true);
        }

        public void UpdateUserVariables(SFSUser user, List<string> changedVars)
        {
            UserVariables.UpdateUser(user, changedVars);
            RaiseUserVariablesUpdated(true);
            // Benefits are also announced when "ben" is among the changed variable names, in any
            // letter case. This event comes after the variables event.
            if (changedVars.Exists(v => v.Equals("ben", StringComparison.OrdinalIgnoreCase)))
                RaiseBenefitsUpdated();
        }

        public void UpdateBenefits(ISFSArray benefits)
        {
            UserVariables.UpdateBenefits(benefits);
            RaiseBenefitsUpdated();
        }

        public void UpdateRanges(List<RangeInfo> loyalty, List<RangeInfo> status)
        {
            // Keeps the caller's lists themselves rather than copies, so later changes to those
            // lists show up here.
            LoyaltyRanges = loyalty;
            StatusRanges = status;
        }

        public void DisableNotifications()
        {
            NotifyVariablesUpdated = false;
        }

        /// <summary>
        /// Lets notifications through again, showing what was held back if notifyAccumValues.
        /// </summary>
        public void EnableNotifications(bool notifyAccumValues, bool animate)
        {
            NotifyVariablesUpdated = true;
            // The variables event fires whether or not notifyAccumValues is set. The flag only
            // decides whether UserVariables first notifies the accumulated values.
            if (notifyAccumValues)
                UserVariables.NotifyAccumValues();
            RaiseUserVariablesUpdated(animate);
        }

        private void RaiseUserVariablesUpdated(bool animate)
        {
            if (OnUserVariablesUpdated != null)
                OnUserVariablesUpdated(animate);
        }

        private void RaiseBenefitsUpdated()
        {
            if (OnBenefitsUpdated != null)
                OnBenefitsUpdated();
        }

        #endregion

        #region Benefits

        public Benefit FindBenefit(string description)
        {
            // List.Find returns the first benefit that matches, or null when none does; both
            // HasBenefit overloads test that null.
            return UserVariables.Benefits.Find(b => b.DescriptionRaw.Equals(description, StringComparison.OrdinalIgnoreCase));
        }

        public Benefit FindBenefit(Benefit.BenefitDesc description)
        {
            return UserVariables.Benefits.Find(b => b.Description == description);
        }

        public bool HasBenefit(string description)
        {
            return FindBenefit(description) != null;
        }

        public bool HasBenefit(Benefit.BenefitDesc description)
        {
            return FindBenefit(description) != null;
        }

        #endregion

        #region Friends

        /// <summary>
        /// The lobby friends list, "f": a row per friend.
        /// </summary>
        public void AddFriends(SFSObject parameters)
        {
            AddFriends(parameters.GetSFSArray("f"));
        }

        /// <summary>
        /// Lobby user rows, as in lobby.listUsers.
        /// </summary>
        public void AddFriends(ISFSArray rows)
        {
            // Each row must itself be an ISFSArray, or the cast throws. The friends event fires
            // once, after all rows are added, even when the array is empty.
            foreach (var row in rows)
                AddFriend(new Friend((ISFSArray)row));
            RaiseFriendsUpdated();
        }

        /// <summary>
        /// The friends API tells no room nor points: a friend the lobby list already holds keeps its row, online as the API says.
        /// </summary>
        public void AddFriends(List<FriendExtract> friends)
        {
            foreach (var friend in friends)
            {
                // A friend that is already known keeps its row and only has Online updated. For
                // example, if id 7 is listed and its extract has no Server, friend 7 becomes
                // offline.
                var known = Friends.Find(f => f.TalsavikId == friend.Relationship.Friend.Id);
                if (known != null)
                    known.Online = friend.Server != null;
                else
                    AddFriend(new Friend(friend));
            }
            RaiseFriendsUpdated();
        }

        private void AddFriend(Friend friend)
        {
            // Removing first means a repeated id ends with one entry, the newest one, placed at
            // the end of the list.
            Friends.RemoveAll(f => f.TalsavikId == friend.TalsavikId);
            Friends.Add(friend);
        }

        public void UpdateFriend(FriendExtract friend)
        {
            SetFriendOnline(friend.Relationship.Friend.Id, friend.Server != null);
        }

        public void UpdateFriend(SFSObject parameters)
        {
            // A missing "id" becomes -1 and a missing "online" becomes false.
            SetFriendOnline(parameters.GetLong("id", -1L), parameters.GetBool("online", false));
        }

        private void SetFriendOnline(long talsavikId, bool online)
        {
            var friend = Friends.Find(f => f.TalsavikId == talsavikId);
            // An unknown id changes nothing and raises no event.
            if (friend != null)
            {
                friend.Online = online;
                RaiseFriendsUpdated();
            }
        }

        private void RaiseFriendsUpdated()
        {
            if (OnFriendsUpdated != null)
                OnFriendsUpdated();
        }

        #endregion
    }
}
