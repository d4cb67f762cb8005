using System.Collections.Generic;
using System.Linq;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;
using UnityEngine;

namespace TaldaRio.UI.Friends
{
	/// The slide-out friends menu: "ButtonFriends" opens and closes "Menu", which lists the friends in "LabelFriends"
	/// ("NoFriendsLabel" when there are none); "LabelNotifications" counts the friend requests received
	public class WidgetFriendList : WidgetContainer
	{
		public class NotificationsContent
		{
			private readonly tk2dTextMesh label;

			public NotificationsContent(tk2dTextMesh label)
			{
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
		}

		private FriendListManager manager;
		private GameObject menu;
		private tk2dTextMesh labelFriends;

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
			labelFriends = GetChildLabel("LabelFriends");
			NoFriendsLabel = GetChildLabel("NoFriendsLabel");
			ContentNotifications = new NotificationsContent(GetChildLabel("LabelNotifications"));
			ContentFriendList = new List<FriendExtract>();
			manager.FriendList.OnChanged += ShowFriends;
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

		private void ShowMenu(bool show)
		{
			if (!show)
			{
				HideWidget(false);
				return;
			}
			if (menu != null)
			{
				menu.GetOrAddComponent<Node>().ShowNode(true);
				EatInput = true;
			}
		}

		/// The list changed while the menu was open: show it now
		private void OnMenuClosed()
		{
			EatInput = false;
			if (FriendListDirty)
			{
				FriendListDirty = false;
				manager.FriendList.NotifyChanged();
			}
		}

		private void ShowFriends()
		{
			ContentFriendList = manager.FriendList.GetListData();
			if (labelFriends != null)
			{
				labelFriends.text = string.Join("\n", ContentFriendList.Select(friend => friend.Relationship.Friend.Nickname).ToArray());
			}
			SetActiveFriendsLabel(ContentFriendList.Count < 1);
		}
	}
}
