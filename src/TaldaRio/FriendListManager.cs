/*
 * Keeps the client's friend data (friends, matches, blocked users, and sent and received friend
 * requests) in a persistent singleton and refills it from JSON replies to FriendsApiRequests and
 * MatchApiRequests calls. Each Request method starts an async call whose success callback is one
 * of the Parse methods. The parser clears and refills its provider, then calls NotifyChanged so
 * listeners redraw. Server pushes on "friend.request" and "friend.accept" trigger refetches. The
 * static user actions change the local lists at once, without waiting for the server reply, and
 * some refetch after a one-second delay.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using TaldaRio.UI.Friends;
using TaldaRio.Model.Friend;
using TaldaRio.Model.Match;
using Game = TaldaRio.Model.Match.Game;
using UserNotifcation = TaldaRio.Model.Friend.UserFriendRequest;

namespace TaldaRio
{
	public class FriendListManager : PersistentSingleton<FriendListManager, ShowInHierarchy>
	{
        /// <summary>
        /// Looked up on every read, so each access returns whatever Locales gives for
        /// "Generic.Player" at that moment.
        /// </summary>
        public static string PLACEHOLDER_NAME
        {
            get { return Locales.GetInstance().Get("Generic.Player"); }
        }

		public const int CONTAINER_ODER_FRIEND_BASE = 0;
		public const int CONTAINER_ODER_FRIEND_LIST = 1;
		public const int CONTAINER_ODER_FRIEND_LIST_MENU = 2;

		/// <summary>
		/// Every list parser below clears its provider before refilling, so each provider mirrors
		/// only the latest server reply plus any local edits made since.
		/// </summary>
		public FriendListProvider FriendList = new FriendListProvider();
		public GameListProvider MatchList = new GameListProvider();
		public UserNotifcationListProvider BlockedList = new UserNotifcationListProvider ();
		public UserNotifcationListProvider SentRequestList = new UserNotifcationListProvider ();
		public UserNotifcationListProvider ReceivedRequestList = new UserNotifcationListProvider ();

		/// <summary>
		/// Set from "totalAmount" in both the full request-list reply and the count-only reply,
		/// whichever arrived last.
		/// </summary>
		public int	ReceivedNotificationsCount;

		/// <summary>
		/// Assigned by Init and null if the prefab could not be loaded. UpdateFriendList,
		/// ParseCountOfFriendRequests, DeleteFriend and OnTravelToSceneStarted read it, and only
		/// the last checks it for null.
		/// </summary>
		public WidgetFriendList WidgetFriendList;

		/// <summary>
		/// Becomes true after the first blocked-list reply is parsed and is not reset anywhere in
		/// this class.
		/// </summary>
		public bool BlockedListInitiated = false;

		public void Init ()
		{
			// The widget is parented to this object at local position zero, so it lives as long as
			// the singleton does.
			this.WidgetFriendList = InstantiateFriendList( transform, Vector3.zero );
			if (this.WidgetFriendList != null) 
			{
				this.WidgetFriendList.Init (this);
			}
		}

		/// <summary>
		/// Loads the prefab through Redirector, parents it and copies the parent's localScale onto
		/// it. Returns its WidgetFriendList component, or null when the resource or the instance is
		/// missing.
		/// </summary>
		private WidgetFriendList InstantiateFriendList( Transform parent, Vector3 newPos )
		{
			UnityEngine.Object resource = TaldaRio.Redirector.LoadResource("Prefabs/Widgets/Friends/WidgetFriendList");
			if (resource == null)
			{
				return null;
			}
			
			GameObject obj = (GameObject) Instantiate(resource);
			if (obj != null)
			{
				obj.transform.parent = parent;
				obj.transform.localScale = parent.localScale;
				obj.transform.localPosition = newPos;
				obj.name = "WidgetFriendList";
				return obj.GetComponent<WidgetFriendList>();
			}
			
			return null;
		}

        public override void RegisterServerCommands()
        {
            base.RegisterServerCommands();

			GameClient client = GameClient.Instance;
			
			if (client != null)
			{
				// Unregisters this listener before subscribing to both extension commands.
				client.UnregisterServerListener(this);
				
				client.SubscribeToServerExtension(this, "friend.request", OnReveivedFriendRequest);
				client.SubscribeToServerExtension(this, "friend.accept", OnReveivedFriendRequestAccepted);
			}
        }

		private void OnReveivedFriendRequest (ISFSObject obj)
		{ 
			// The push payload is ignored; the whole request list is fetched again with the
			// default start 0 and max -1.
			RequestFriendRequests(0, -1);
		}

		private void OnReveivedFriendRequestAccepted (ISFSObject obj)
		{ 
			// -1 is the fallback when "idUser" is absent, and such pushes are ignored.
			long acceptedFriendID = obj.GetLong("idUser", -1);
			
			if (acceptedFriendID != -1) {
				// The accepted user is fetched as a friend (online false) and merged in by
				// UpdateFriendList, then dropped from the sent-request list because that request
				// is no longer pending.
				RequestFriendInfo (acceptedFriendID, false);
				FriendListManager.Instance.SentRequestList.RemoveWithId (acceptedFriendID);
			}
			
		}

		public void RequestFriendRequests(int start = 0, int max = -1)
		{
			FriendsApiRequests.GetListOfRequests (ParseListOfFriendRequests,
			                              (e) => {
				PSLog.W(CommonLogCategories.Friends).Invoke  (PSLog.Format ("Get list of FriendRequests didn't success: {0}", e)); 
			}, start, max);
		}
		
		/// <summary>
		/// Uses its own argument set and routes the reply to ParseCountOfFriendRequests, which
		/// reads only "totalAmount" and leaves both request lists unchanged.
		/// </summary>
		public void RequestFriendRequestsCount()
		{
			FriendsApiRequests.GetListOfRequests(ParseCountOfFriendRequests,
			                                     (e) => {
				PSLog.W(CommonLogCategories.Friends).Invoke (PSLog.Format ("Get count of FriendRequests didn't success: {0}", e)); 
			}, -1, 0, 0 );
		}

		public void RequestFriendRequestsLater( float delay, int start = 0, int max = -1 )
		{
			// start and max are captured by the closure when this is called, not when the delay
			// ends.
			this.WaitForSecondAndExec( delay, delegate( object[] p ) {
				RequestFriendRequests(start, max);
			});
		}

		public void RequestFriendList(int start = 0, int max = -1) {
			FriendsApiRequests.GetListOfFriends (ParseListOfFriends,
			                              (e) => {
				PSLog.W(CommonLogCategories.Friends).Invoke (PSLog.Format ("Get list of friends didn't success: {0}", e)); 
			}, start, max);
			
		}

		public void RequestFriendListLater( float delay, int start = 0, int max = -1 )
		{
			this.WaitForSecondAndExec( delay, delegate( object[] p ) {
				RequestFriendList(start, max);
			});
		}

		public void RequestMatchList(int start = 0, int max = -1) {
			MatchApiRequests.GetListOfMatches (ParseListOfMatches,
			                              (e) => {
				PSLog.W(CommonLogCategories.Friends).Invoke  (PSLog.Format ("Get list of matches didn't success: {0}", e)); 
			}, start, max);
		}

		public void RequestMatchListLater( float delay, int start = 0, int max = -1 )
		{
			this.WaitForSecondAndExec( delay, delegate( object[] p ) {
				RequestMatchList(start, max);
			});
		}
		
		public void RequestBlockedList( int start = 0, int max = -1)
		{
			FriendsApiRequests.GetListOfFriendsBanned (ParseListOfBanned,
			                               (e) => {
				PSLog.W(CommonLogCategories.Friends).Invoke  (PSLog.Format ("Get list of banned didn't success: {0}", e)); 
			}, start, max);
		}

		public void RequestBlockedListLater( float delay, int start = 0, int max = -1 )
		{
			this.WaitForSecondAndExec( delay, delegate( object[] p ) {
				RequestBlockedList(start, max);
			});
		}

		/// <summary>
		/// The three requests are independent and their replies can arrive in any order; each
		/// parser writes only its own fields.
		/// </summary>
		public void InitFriendList()
		{
			RequestFriendList();
			RequestFriendRequestsCount();
			RequestBlockedList();
		}

		public void RequestFriendInfo(long id, bool online)
		{
			// The id is captured only for the warning; the friend's identity comes from the reply
			// body.
			FriendsApiRequests.GetFriendInfo ((s) =>
			{
				ParseFriendInfo (s, online);
			}, (e) => {
				PSLog.W(CommonLogCategories.Friends).Invoke  (PSLog.Format ("Get info of friend[{0}] didn't success: {1}", id, e)); 
			}, id);
		}

		public void RequestFriendInfoLater( float delay, long id, bool online )
		{
			this.WaitForSecondAndExec( delay, delegate( object[] p ) {
				RequestFriendInfo(id, online);
			});
		}

		private void ParseListOfFriends( string text )
		{
			try
			{ 
				// Empty replies, or replies arriving while GameController.Instance is null, are
				// dropped and FriendList keeps its previous contents.
				if(!string.IsNullOrEmpty(text) && GameController.Instance != null)
				{
					PSLog.L(CommonLogCategories.Friends).Invoke ("Parsing received List of friends.");
					
					Hashtable hash = text.FromJSONString ();
					
					// A missing "values" key yields an empty list, so the reply still clears
					// FriendList.
					ArrayList values = hash.GetList ("values", new ArrayList ());
					List<FriendExtract> newFriends = SFSObjectWrapper<FriendExtract>.CreateFromArray (values);
					
					FriendList.Clear();
					FriendList.AddRange (newFriends);
					// Sorting happens before NotifyChanged, so listeners see the list already in
					// PreferedSort order.
					FriendList.Sort(FriendExtract.PreferedSort());
					FriendList.NotifyChanged ();
					
					Scene currentScene = GameController.GetCurrentScene();
					if( currentScene != null )
					{
						currentScene.OnReceivedNewListFriends( FriendList.GetListData() );
					}
				}
			}
			catch (Exception e) {
				// Errors are logged with the raw text and not rethrown, so callers of the request
				// never see them.
				PSLog.F(CommonLogCategories.Friends, true, e).Invoke(PSLog.Format("ParseListOfFriend crashed with text: {0}, e: {1}", text, e));
			}
		}

		private void ParseListOfMatches( string text )
		{
			PSLog.L(CommonLogCategories.Friends).Invoke ("Parsing received List of matches.");
			// Unlike the friends parser, failures here are logged and then rethrown, wrapped with
			// the raw text.
			try {
				Hashtable hash = text.FromJSONString ();
				ArrayList values = hash.GetList ("values", new ArrayList ());
				
				MatchList.Clear ();
				MatchList.AddRange (SFSObjectWrapper<Game>.CreateFromArray (values));
				MatchList.NotifyChanged ();
			} catch(Exception e) {
				Debug.LogErrorFormat("Failed to ParseListOfMatches with: {0}", text);
				throw new Exception (string.Format("Failed to ParseListOfMatches with: {0}", text), e);
			}
		}

		/// <summary>
		/// Has no try/catch. BlockedListInitiated is set only after Clear, AddRange and
		/// NotifyChanged all return.
		/// </summary>
		private void ParseListOfBanned( string text )
		{
			PSLog.L(CommonLogCategories.Friends).Invoke ("Parsing received List of banned.");
			Hashtable hash = text.FromJSONString ();
			
			ArrayList values = hash.GetList ("values", new ArrayList ());
			
			BlockedList.Clear ();
			BlockedList.AddRange (SFSObjectWrapper<UserNotifcation>.CreateFromArray (values));
			BlockedList.NotifyChanged ();
			BlockedListInitiated = true;
		}
		
		private void ParseListOfFriendRequests(string text)
		{
 			PSLog.L(CommonLogCategories.Friends).Invoke ("Parsing received List of UserFriendRequest.");
			Hashtable hash = text.FromJSONString ();
			
			ArrayList values = hash.GetList ("values", new ArrayList ());
			List<UserNotifcation> requests = SFSObjectWrapper<UserNotifcation>.CreateFromArray (values);
			
			// Taken from the same reply as the list; it may exceed requests.Count when the server
			// paged the results.
			ReceivedNotificationsCount = hash.Get<int> ("totalAmount");
			
			SentRequestList.Clear ();
			ReceivedRequestList.Clear ();
			
			// Requests are split on IsSent. For example, three entries where only the first has
			// IsSent true leave one in SentRequestList and two in ReceivedRequestList.
			for (int i = 0; i < requests.Count; i++) {
				UserNotifcation request = requests [i];
				if (request.IsSent) {
					SentRequestList.Add (request);	
				} else {
					ReceivedRequestList.Add (request);
				}
			}
			
			ReceivedRequestList.NotifyChanged ();
			SentRequestList.NotifyChanged ();
		}

		private void ParseCountOfFriendRequests(string text)
		{
			PSLog.L(CommonLogCategories.Friends).Invoke ("Parsing received Count of UserFriendRequest.");
			Hashtable hash = text.FromJSONString ();
			
			ReceivedNotificationsCount = hash.Get<int> ("totalAmount");
			
			// Assumes Init has already created WidgetFriendList; the widget refreshes its badge
			// from ReceivedNotificationsCount.
			WidgetFriendList.ContentNotifications.UpdateNotificationCount();
		}

		private void ParseFriendInfo(string text, bool online)
		{
			Hashtable hash = text.FromJSONString();
			FriendExtract friend = new FriendExtract(hash);

			// A friend Id of -1 in the parsed reply means there is no friend to merge, so nothing
			// changes.
			if(friend.Relationship.Friend.Id != -1)
			{
				UpdateFriendList(friend);
			}
		}

        /// <summary>
        /// List is sorted once per update
        /// </summary>
		private void UpdateFriendList( FriendExtract updateFriend )
		{
			// Replaces the entry with the same friend Id and marks it dirty; if no entry matches,
			// the friend is appended. Only the first match is replaced.
			bool found = false;
			
			for(int i = 0; i < FriendList.Count(); i++)
			{
				FriendExtract friend = FriendList[i];
				
				if(friend.Relationship.Friend.Id == updateFriend.Relationship.Friend.Id)
				{
					FriendList[i] = updateFriend;
					FriendList[i].SetDirty(true);
					found = true;
					break;
				}
			}
			
			if(!found)
			{
				FriendList.Add(updateFriend);
			}

			FriendList.Sort(FriendExtract.PreferedSort());

			// While the menu is open, NotifyChanged is held back and FriendListDirty is set so the
			// widget can refresh later; otherwise listeners are notified now and the flag is
			// cleared.
			if(!WidgetFriendList.IsMenuActive)
			{
				FriendList.NotifyChanged();
				WidgetFriendList.FriendListDirty = false;
			}
			else
			{
				WidgetFriendList.FriendListDirty = true;
			}

			// Map runs the delegate only when a current scene is available. A non-null Server
			// counts as online, null as offline, and the scene then also gets the whole list.
			GameController.GetCurrentScene().Map(delegate(Scene currentScene)
			{
				if(updateFriend.Server != null)
				{
					currentScene.OnReceivedNewFriend( updateFriend );
				}
				else
				{
					currentScene.OnFriendOffline( updateFriend );
				}
				
				currentScene.OnReceivedNewListFriends( FriendList.GetListData() );
			});
		}
		
		protected override void OnTravelToSceneStarted( string prevScene, string newScene )
		{
			base.OnTravelToSceneStarted( prevScene, newScene );
			
			// The static Instance is used here, which is this object for the singleton.
			if(Instance.WidgetFriendList)
				Instance.WidgetFriendList.HideWidget(true);
		}

		/// <summary>
		/// The friend is removed locally right away, whether or not the server call later succeeds.
		/// The "no friends" label is then toggled when the widget's ContentFriendList is empty.
		/// </summary>
		public static void DeleteFriend(long friendId)
		{
			FriendsApiRequests.DeleteFriend ((s) =>
			                                 {
				UnityEngine.Debug.Log(string.Format("Removed friend {0}", s));
			}, (e) => {
				UnityEngine.Debug.LogWarning(string.Format("Couldn't remove friend! {0}", e));
			}, friendId);
			
			Instance.FriendList.RemoveWithId(friendId);
			Instance.WidgetFriendList.SetActiveFriendsLabel(Instance.WidgetFriendList.ContentFriendList.Count < 1);
		}

		/// <summary>
		/// The favourite flag is changed locally and the list re-sorted and notified before the
		/// server replies, so the UI updates immediately.
		/// </summary>
		public static void ChangeFriendFavourite(long friendId, bool newValue)
		{
			FriendsApiRequests.PutFriendFavourite ((s) =>
			{
				UnityEngine.Debug.Log(string.Format("Favourite friend state changed {0}", s));
			}, (e) => {
				UnityEngine.Debug.LogWarning(string.Format("Couldn't favourite friend! {0}", e));
			}, friendId, newValue);
			
			Instance.LocalFavoriteFriend(friendId, newValue);
			Instance.FriendList.Sort(FriendExtract.PreferedSort());
			Instance.FriendList.NotifyChanged();
		}
		
		public void LocalFavoriteFriend(long id, bool newValue)
		{
			// Only the first entry with the matching Id is changed; an unknown id changes nothing.
			for(int i = 0; i < FriendList.Count(); i++)
			{
				FriendExtract friend = FriendList[i];
				
				if(friend.Relationship.Friend.Id == id)
				{
					friend.SetFavorite(newValue);
					break;
				}
			}
		}

        private static void PopUpLimitFriends()
        {
            string message = Locales.GetInstance().Get("PopupError.FriendsLimit");
            // The popup is shown only if a current scene exists.
            GameController.GetCurrentScene().Map(currentScene => { currentScene.ShowErrorMessage(message, PopupError.FeedbackType.Error); });
        }

		#region handling friend requests
		/// <summary>
		/// The request leaves ReceivedRequestList immediately. A failed accept shows the
		/// friends-limit popup; a failed reject only logs.
		/// </summary>
		public static void HandleFriendRequest(long friendId, bool accept)
		{
            FriendsApiRequests.PutFriendRequestAction(t =>
			{
				PSLog.L(CommonLogCategories.Friends).Invoke(PSLog.Format("Friend with ID {0} {1}", friendId, !accept ? "rejected" : "accepted"));
			},
			e =>
			{
				PSLog.W(CommonLogCategories.Friends).Invoke(PSLog.Format("Failed to handle friend request {0}", e));
                if (accept)
                    PopUpLimitFriends();
			}, friendId, accept);

			Instance.ReceivedRequestList.RemoveWithId(friendId);
		}

		public static void AcceptFriendRequest(long friendId)
		{
			HandleFriendRequest(friendId, true);
			// One second after the accept is sent, the new friend's info is fetched and merged by
			// UpdateFriendList.
			Instance.RequestFriendInfoLater( 1.0f, friendId, false );
 		}

		public static void RejectFriendRequest(long friendId)
		{
			HandleFriendRequest(friendId, false);
		}

        public static void SendFriendRequest(long friendId)
        {
            FriendsApiRequests.PostFriendRequest(t =>
			{
				PSLog.L(CommonLogCategories.Friends).Invoke(PSLog.Format("Sent friend request to ID {0}", friendId));
				// On success the request lists are refetched, so SentRequestList picks up the new
				// request from the server. Every failure shows the friends-limit popup.
				Instance.RequestFriendRequests();
			},
			e =>
			{
				PSLog.W(CommonLogCategories.Friends).Invoke(PSLog.Format("Failed to send friend request {0}", e));
                PopUpLimitFriends();
			}, friendId);
        }
		
		public static void DeleteFriendRequest(long friendId)
		{
			FriendsApiRequests.DeleteFriendRequest(t =>
			{
				PSLog.L(CommonLogCategories.Friends).Invoke(PSLog.Format("Friend with ID {0} deleted", friendId));
			},
			e =>
			{
				PSLog.W(CommonLogCategories.Friends).Invoke(PSLog.Format("Failed to handle friend deletion {0}", e));
			}, friendId);
			
			// Removed locally without waiting for the delete to succeed.
			Instance.SentRequestList.RemoveWithId(friendId);
		}
		#endregion


		#region blocking friends
		/// <summary>
		/// Chooses between posting and deleting the ban, then edits the local lists at once without
		/// waiting for the reply.
		/// </summary>
		public static void HandleBlockFriend(long friendId, bool block)
		{
			if (block) {
				FriendsApiRequests.PostFriendBan (
				t => { PSLog.L (CommonLogCategories.Friends).Invoke (PSLog.Format ("Friend with ID {0} blocked", friendId)); },
				e => { PSLog.W (CommonLogCategories.Friends).Invoke (PSLog.Format ("Failed to handle friend block {0}", e)); },
				friendId);
			} else {
				FriendsApiRequests.DeleteFriendBan (
				t => { PSLog.L (CommonLogCategories.Friends).Invoke (PSLog.Format ("Friend with ID {0} unblocked", friendId)); },
				e => { PSLog.W (CommonLogCategories.Friends).Invoke (PSLog.Format ("Failed to handle friend block {0}", e)); },
				friendId);
			}
			
			// The entry is removed for both block and unblock; the refetch one second later
			// rebuilds BlockedList from the server, including a newly blocked user.
			Instance.BlockedList.RemoveWithId (friendId);
			Instance.RequestBlockedListLater (1.0f, 0, -1);
			
			if (block) {
				// Blocking removes the user from both request lists and from FriendList.
				Instance.SentRequestList.RemoveWithId (friendId);
				Instance.ReceivedRequestList.RemoveWithId (friendId);
				Instance.FriendList.RemoveWithId (friendId);
			} else {
				// Unblocking fetches the user's friend info and the request lists again after one
				// second.
				Instance.RequestFriendInfoLater (1.0f, friendId, false);
				Instance.RequestFriendRequestsLater (1.0f);
			}

		}

		public static void BlockFriend(long friendId)
		{
			HandleBlockFriend(friendId, true);
		}
		
		public static void UnblockFriend(long friendId)
		{
			HandleBlockFriend(friendId, false);
		}

		#endregion

	}

}
