using Sfs2X.Entities.Data;
using TaldaRio;

/// <summary>
/// A player's profile as the server sends it (same keys as the user variables), with a friend request to a player who isn't a friend.
/// </summary>
public class PopupUserProfile : Popup
{
	protected override void OnAwake()
	{
		base.OnAwake();
		GetChildButton("ButtonClose").OnTouched = _ => Close();
	}

	public void InitPopup(SFSObject profile)
	{
		var user = new UserVariables();
		user.UpdateUser(profile);
		GetChildLabel("LabelName").text = user.RealName;
		GetChildLabel("LabelLevel").text = user.Level.ToStringLocale();
		GetChildLabel("LabelGamesPlayed").text = user.GamesPlayed.ToStringLocale();
		GetChildLabel("LabelGamesWon").text = user.GamesWon.ToStringLocale();
		GetChildLabel("LabelAchievements").text = user.AchievementsWon + " / " + user.AchievementsTotal;

		// Another player, not a friend yet: a friend request
		var buttonAddFriend = GetChildButton("ButtonAddFriend");
		buttonAddFriend.SetActive(!user.IsLocalPlayer && !FriendListManager.Instance.FriendList.GetListData().Exists(f => f.Relationship.Friend.Id == user.TalsavikId));
		buttonAddFriend.OnTouched = _ =>
		{
			FriendListManager.SendFriendRequest(user.TalsavikId);
			buttonAddFriend.SetActive(false);
		};
	}
}
