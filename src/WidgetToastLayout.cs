/*
 * Fills one of a toast's child layouts from the toast's data: an achievement, a plain message or a
 * friend. Each Init method finds its layout by name, shows only that child, reads the matching
 * data type and fills labels, sprites and buttons. The layouts are the toast's direct children,
 * captured when this object is built.
 */
using System.Linq;
using TaldaRio;
using TaldaRio.FacebookSDK;
using TaldaRio.Extensions;
using System.Collections;
using UnityEngine;

public class WidgetToastLayout
{
	private const string MessageLayoutRoot = "LayoutMessage";
	private const string AchievementLayoutRoot = "LayoutAchievement";
	private const string FriendLayoutRoot = "LayoutFriend";

	private readonly Transform[] layouts;

	protected WidgetToast toast;
	public WidgetToastLayout(WidgetToast _toast)
	{
		toast = _toast;
		// Captured once, so children added to the toast later are not hidden by OnlyShow.
		layouts = this.toast.transform.Children().ToArray();
	}

	public void InitAchievementLayout()
	{
		// GetOrAddComponent makes sure the layout has a Node, so the child lookups below can run
		// on it.
		var achievementLayout = toast.transform.Find(AchievementLayoutRoot).GetOrAddComponent<Node>();
		OnlyShow(achievementLayout.transform);

		var pic = achievementLayout.GetGameObject("SpriteAchievement");
		var labelAchievementName = achievementLayout.GetChildLabel("LabelAchievementName");
		var labelPoints = achievementLayout.GetChildLabel("LeftPoints/LabelPoints");
		
		var labelCoins = achievementLayout.GetChildLabel("RightCoins/LabelCoins");
		labelCoins.text = string.Empty;
		var shareButton = achievementLayout.GetChildButton("ButtonShare");
		var coinTransform = achievementLayout.GetChildTransform("RightCoins");
		// The coin group stays hidden unless the achievement has a coin benefit, and that is only
		// checked after the image download completes.
		coinTransform.SetActive(false);

		// The as cast yields null when Data is another toast type, so the next line needs an
		// AchievementToastData.
		AchievementToastData data = toast.Data as AchievementToastData;
		AchievementSimple achievement = data.Achievement;

		if (shareButton)
		{
			shareButton.OnTouched = _ =>
			{
				// Facebook logins post straight away; any other login gets a reminder popup
				// instead.
				if (GameController.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook)
				{
					FacebookController.PostFeedWithoutCustomPopup(achievement.Title, achievement.Description);
				}
				else
				{
					GameController.GetCurrentScene().Map(currentScene =>
					{
						currentScene.OpenPopup<PopupSystem>(p =>
						{
							p.Init(Locales.Instance.Get("PopupSystem.FacebookShareReminder"), PopupSystem.CustomType.FacebookLoginReminer);
						});
					});
				}
			};
		}

		// download image
		toast.DownloadImage(achievement.ImageUrl, pic, DownloadController.CacheType.ExpireTime, null, default(Vector2),
			(completedWithNoErrors, go) =>
			{
				go.SetSortingLayer(toast.GetSortingLayer());
				// One above the toast's order, so the downloaded image draws over the toast.
				go.SetSortingOrder(toast.GetSortingOrder() + 1);

				// The text is filled only inside this callback, which does not check
				// completedWithNoErrors.
				labelAchievementName.text = achievement.Title;
				labelPoints.text = achievement.Points + string.Empty;
				for (int i = 0; i < achievement.benefits.Count; i++)
				{
					// Each coin benefit overwrites the label, so with coin benefits worth 50 and
					// then 100 the label shows 100.
					if (achievement.benefits[i].IsCoins())
					{
						coinTransform.SetActive(true);
						labelCoins.text = achievement.benefits[i].GetValue().ToString();
					}
				}
			});

		if (achievement.DirectShare)
		{
			// Runs as a coroutine on GameController, so the post happens after a one second wait
			// even though this class is not a component.
			GameController.Instance.StartCoroutine(ShareAchievement(achievement.Title, achievement.Description, 1f));
		}
	}

	public void InitMessageLayout()
	{
		var messageLayout = toast.transform.Find(MessageLayoutRoot).GetOrAddComponent<Node>();
		OnlyShow(messageLayout.transform);

		// get helper
		var iconSprite = messageLayout.GetChildSprite("SpriteIcon");
		var titleLabel = messageLayout.GetChildLabel("LabelTitle");
		var messageLabel = messageLayout.GetChildLabel("LabelMessage");

		MessageToastData data = toast.Data as MessageToastData;
		iconSprite.SetSprite(data.IconName);
		titleLabel.text = data.Title;
		messageLabel.text = data.Message;
	}

	public void InitFriendLayout()
	{
		var friendLayout = toast.transform.Find(FriendLayoutRoot).GetOrAddComponent<Node>();
		OnlyShow(friendLayout.transform);

		// get helper
		var nameLabel = friendLayout.GetChildLabel("LabelFriendName");
		var profileButton = friendLayout.GetChildButton("ButtonProfile");
		AvatarRemoteSprite avatarSprite = friendLayout.GetChildTransform("SpriteRemoteUserAvatar").GetComponent<AvatarRemoteSprite>();

		// init
		FriendToastData data = toast.Data as FriendToastData;
		nameLabel.text = data.friendNickname;
		avatarSprite.SetAvatarSprite(data.friendId, AvatarRemoteSprite.AvatarType.MediumAvatar);
		GameClient client = GameObject.FindObjectOfType<GameClient>();
		// The avatar and the profile button both request the same friend's profile.
		avatarSprite.GetComponent<Button>().OnTouched = _ => client.RequestUserProfile(data.friendId);
		profileButton.OnTouched = _ => client.RequestUserProfile(data.friendId);
	}

	private void OnlyShow(Transform selected)
	{
		// Exactly one layout stays active; if selected is not a direct child, all of them are
		// hidden.
		for (int i = 0; i < layouts.Count(); ++i)
			layouts[i].SetActive(layouts[i] == selected);
	}
	
	private IEnumerator ShareAchievement(string title, string description, float delay = 0.5f)
	{
		yield return new WaitForSeconds(delay);
		FacebookController.PostFeedWithoutCustomPopup(title, description);
	}
}
