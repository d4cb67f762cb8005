using Sfs2X.Entities.Data;
using TaldaRio;

/// <summary>
/// A player's profile as the server sends it (same keys as the user variables).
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
	}
}
