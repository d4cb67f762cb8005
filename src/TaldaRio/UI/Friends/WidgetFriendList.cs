using System;
using System.Collections.Generic;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;
using UnityEngine;

namespace TaldaRio.UI.Friends
{
	/// The slide-out friends menu: "ButtonFriends" opens and closes "Menu", which lists the friends in "Friends" as
	/// RankingPlayerWidget rows with favourite, delete and block ("NoFriendsLabel" when there are none), the friend requests
	/// received in "Requests" and the blocked players in "Blocked"; "LabelNotifications" counts the friend requests received
	public class WidgetFriendList : WidgetContainer
	{
		/// The friend requests received: a row each, to accept or reject, and their count on the friends button
		public class NotificationsContent
		{
			private readonly WidgetFriendList widget;
			private readonly tk2dTextMesh label;

			public NotificationsContent(WidgetFriendList widget, tk2dTextMesh label)
			{
				this.widget = widget;
				this.label = label;
			}

			public void UpdateNotificationCount()
			{
				var count = FriendListManager.Instance.ReceivedNotificationsCount;
				if (label != null)
				{
					label.text = count.ToString();
					label.SetActive(count > 0);
				}
			}

			public void ShowRequests()
			{
				widget.ShowRows("Requests", widget.FriendRequest, "Request", widget.manager.ReceivedRequestList.GetListData(), (row, request) =>
				{
					long id = request.Friend.Id;
					widget.GetChildWidget<tk2dTextMesh>("LabelName", row).text = request.Friend.Nickname;
					widget.GetChildWidget<Button>("ButtonAccept", row).OnTouched = _ => Answer(() => FriendListManager.AcceptFriendRequest(id));
					widget.GetChildWidget<Button>("ButtonReject", row).OnTouched = _ => Answer(() => FriendListManager.RejectFriendRequest(id));
				});
				UpdateNotificationCount();
			}

			/// The request leaves the list at once; the count comes again once the server has the answer
			private void Answer(Action answer)
			{
				answer();
				widget.manager.ReceivedRequestList.NotifyChanged();
				widget.manager.RequestFriendRequestsLater(1f);
			}
		}

		public GameObject RankingPlayerWidget;
		public GameObject FriendRequest;
		public GameObject BlockedFriend;

		private FriendListManager manager;
		private GameObject menu;

		public NotificationsContent ContentNotifications { get; private set; }

		public List<FriendExtract> ContentFriendList { get; private set; }

		public tk2dTextMesh NoFriendsLabel { get; private set; }

		public bool FriendListDirty { get; set; }

		public bool IsMenuActive
		{
			get { return menu != null && menu.activeSelf; }
		}

		public void Init(FriendListManager friendListManager)
		{
			manager = friendListManager;
			menu = GetChildGameObject("Menu");
			NoFriendsLabel = GetChildLabel("NoFriendsLabel");
			ContentNotifications = new NotificationsContent(this, GetChildLabel("LabelNotifications"));
			ContentFriendList = new List<FriendExtract>();
			manager.FriendList.OnChanged += ShowFriends;
			manager.ReceivedRequestList.OnChanged += ContentNotifications.ShowRequests;
			manager.BlockedList.OnChanged += ShowBlocked;
			gameClient.Player.OnFriendsUpdated += ShowChangedFriends;
			var button = GetChildButton("ButtonFriends");
			if (button != null)
			{
				button.OnTouched += b => ShowMenu(!IsMenuActive);
			}
			HideWidget(true);
			ShowFriends();
			// Each scene starts its own input stack: the button listens above every scene, without eating its input
			EatInput = false;
			EnableInput(true);
			GlobalEventManager.AddListener<AppLifeCycleTravelCompletedEvent>(e => EnableInput(true));
		}

		public override int GetContainerSortingOrder()
		{
			return FriendListManager.CONTAINER_ODER_FRIEND_LIST;
		}

		protected override void OnDie()
		{
			if (manager != null)
			{
				manager.FriendList.OnChanged -= ShowFriends;
				manager.ReceivedRequestList.OnChanged -= ContentNotifications.ShowRequests;
				manager.BlockedList.OnChanged -= ShowBlocked;
				gameClient.Player.OnFriendsUpdated -= ShowChangedFriends;
			}
			base.OnDie();
		}

		/// Closes the menu (at once, or with its hide animation)
		public void HideWidget(bool immediate)
		{
			if (menu == null || !menu.activeSelf)
			{
				return;
			}
			if (immediate)
			{
				menu.SetActive(false);
				OnMenuClosed();
			}
			else
			{
				menu.GetOrAddComponent<Node>().ShowNode(false, 0.4f, () =>
				{
					menu.SetActive(false);
					OnMenuClosed();
				});
			}
		}

		public void SetActiveFriendsLabel(bool active)
		{
			if (NoFriendsLabel != null)
			{
				NoFriendsLabel.SetActive(active);
			}
		}

		/// Opens and asks for the friends and friend requests as they are now (a friend may have ended the friendship)
		private void ShowMenu(bool show)
		{
			if (!show)
			{
				HideWidget(false);
				return;
			}
			if (menu != null)
			{
				manager.RequestFriendList();
				manager.RequestFriendRequests();
				menu.GetOrAddComponent<Node>().ShowNode(true);
				EatInput = true;
			}
		}

		private void OnMenuClosed()
		{
			EatInput = false;
			ShowChangedFriends();
		}

		/// The list changed while the menu was open (a request accepted, a player unblocked): show it now
		private void ShowChangedFriends()
		{
			if (FriendListDirty)
			{
				FriendListDirty = false;
				manager.FriendList.NotifyChanged();
			}
		}

		/// A row a friend, as the lobby list knows it (room, points) or else as the friends API does
		private void ShowFriends()
		{
			ContentFriendList = manager.FriendList.GetListData();
			ShowRows("Friends", RankingPlayerWidget, "Friend", ContentFriendList, (row, friend) =>
			{
				long id = friend.Relationship.Friend.Id;
				var known = gameClient.Player.Friends.Find(f => f.TalsavikId == id);
				row.GetComponent<RankingPlayerWidget>().Init(known ?? new Friend(friend), defaultZ, false, 0);
				GetChildWidget<Button>("ButtonFavourite", row).OnTouched = _ => FriendListManager.ChangeFriendFavourite(id, !friend.Relationship.Favourite);
				GetChildWidget<Button>("ButtonDelete", row).OnTouched = _ =>
				{
					FriendListManager.DeleteFriend(id);
					manager.FriendList.NotifyChanged();
				};
				GetChildWidget<Button>("ButtonBlock", row).OnTouched = _ =>
				{
					FriendListManager.BlockFriend(id);
					manager.FriendList.NotifyChanged();
				};
			});
			SetActiveFriendsLabel(ContentFriendList.Count < 1);
		}

		private void ShowBlocked()
		{
			ShowRows("Blocked", BlockedFriend, "Blocked", manager.BlockedList.GetListData(), (row, blocked) =>
			{
				long id = blocked.Friend.Id;
				GetChildWidget<tk2dTextMesh>("LabelName", row).text = blocked.Friend.Nickname;
				GetChildWidget<Button>("ButtonUnblock", row).OnTouched = _ =>
				{
					FriendListManager.UnblockFriend(id);
					manager.BlockedList.NotifyChanged();
				};
			});
		}

		/// The grid of that name gets a row of the prefab an item (named prefix and index) in place of the rows it had
		private void ShowRows<T>(string gridName, GameObject prefab, string prefix, List<T> items, Action<GameObject, T> init)
		{
			var grid = GetChildGameObject(gridName);
			foreach (Transform row in grid.transform)
			{
				row.gameObject.SetActive(false);
				Destroy(row.gameObject);
			}
			for (int i = 0; i < items.Count; i++)
			{
				var row = InstantiateObject(prefab, grid.transform);
				row.name = prefix + i;
				init(row, items[i]);
			}
			grid.GetComponent<GridLayout>().Layout();
		}
	}
}
